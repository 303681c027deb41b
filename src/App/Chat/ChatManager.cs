/*
 * Tracks the chat session for the current game profile. Update runs each frame: it compares the
 * connection and profile against stored values, opens a session when the link comes up, and clears
 * friend data when the link drops, the profile goes offline or its nickname changes. Server
 * results come in through the public On, Receive, Add and Update methods, which edit Friends, the
 * self contact and the group lists, then raise flags. UI code reads each flag once through the
 * Consume methods. OnEnable2 must run before Update or any Request call, because those methods use
 * the cached connection.
 */
using System.Collections.Generic;
using System.Linq;
using B;
using C;
using Magic.Game.Common.Profile;
using UnityEngine;

namespace App.Chat
{
	public class ChatManager : State
	{
		/// <summary>
		/// Link state from the previous Update, so only a connect or disconnect edge triggers work.
		/// </summary>
		private bool					wasConnected;
		private ConnectionState			connection;
		/// <summary>
		/// Compared by OnLoginFailedById and reset to 0 on a match.
		/// </summary>
		private int						loginUserId;
		/// <summary>
		/// Set by a change and cleared by the matching Consume method, so each change is reported
		/// once.
		/// </summary>
		private bool					messagesChanged;
		private bool					profileUpdated;
		private bool					listChanged;
		/// <summary>
		/// Username from the last accepted OnUserLogin; empty means no server login, and
		/// OnUserLogin treats the next login as new.
		/// </summary>
		private string					nickname;
		/// <summary>
		/// Profile nickname last seen by Update or sent by Authenticate; Update compares it with
		/// the live profile to detect a switch.
		/// </summary>
		private string					currentNickname;
		private Contact					self;
		/// <summary>
		/// These three lists are parallel and are indexed together; they stay null until
		/// ReceiveGroups stores them.
		/// </summary>
		private List<string>			groupNames;
		private List<int>				groupIds;
		private List<string>			groupTypes;

		public AuthStatus				Authentication	=	AuthStatus.AUTH_UNDEFINED;
		public Dictionary<string, Texture2D> Avatars	=	new Dictionary<string, Texture2D>();
		public Dictionary<string, string> StatusMessages	=	new Dictionary<string, string>();
		public List<Contact> Friends					=	new List<Contact>();

		/// <summary>
		/// -1 means no pending login; ResetSession replays any other value through LoginUserById.
		/// </summary>
		private int						pendingUserId	=	-1;

		/// <summary>
		/// The only version CheckVersion accepts.
		/// </summary>
		private static int				protocolVersion	=	1;

		public string GetNickname()
		{
			return nickname;
		}

		private void SetNickname(string value)
		{
			nickname = value;
		}

		public string GetCurrentNickname()
		{
			return currentNickname;
		}

		private void SetCurrentNickname(string value)
		{
			currentNickname = value;
		}

		public bool HasNickname()
		{
			return !string.IsNullOrEmpty(GetNickname());
		}

		public Contact GetSelf()
		{
			return self;
		}

		private void SetSelf(Contact value)
		{
			self = value;
		}

		public List<string> GetGroupNames()
		{
			return groupNames;
		}

		private void SetGroupNames(List<string> value)
		{
			groupNames = value;
		}

		public List<int> GetGroupIds()
		{
			return groupIds;
		}

		private void SetGroupIds(List<int> value)
		{
			groupIds = value;
		}

		public List<string> GetGroupTypes()
		{
			return groupTypes;
		}

		private void SetGroupTypes(List<string> value)
		{
			groupTypes = value;
		}

		/// <summary>
		/// Caches the connection before base setup, since Update and every Request method
		/// dereference it.
		/// </summary>
		public override void OnEnable2()
		{
			connection = GetState<ConnectionState>();
			base.OnEnable2();
		}

		public override void Update()
		{
			if (connection.IsConnected() != wasConnected)
			{
				wasConnected = connection.IsConnected();
				if (wasConnected)
				{
					// A fresh link starts with a session request; a dropped link forgets the
					// server login and all friend state.
					RequestOpenSession();
				}
				else
				{
					SetNickname(string.Empty);
					ClearFriendData();
				}
			}
			XmlProfile profile = GetState<ProfileState>().GetProfile();
			// The profile went offline while a nickname was active. A logout is sent only if
			// authentication had succeeded, and the status is then reset.
			if (!profile.IsOnline && !string.IsNullOrEmpty(GetCurrentNickname()))
			{
				SetCurrentNickname(string.Empty);
				ClearFriendData();
				if (Authentication == AuthStatus.AUTH_SUCCESS)
				{
					RequestLogout();
				}
				Authentication = AuthStatus.AUTH_UNDEFINED;
			}
			else if (profile.IsOnline && GetCurrentNickname() != profile.Player.Nickname)
			{
				// Covers the first online frame too (stored nickname empty). Authentication waits
				// until OnUserLogin has supplied a nickname.
				SetCurrentNickname(profile.Player.Nickname);
				ClearFriendData();
				if (!string.IsNullOrEmpty(GetNickname()))
				{
					Authenticate();
				}
			}
			base.Update();
		}

		/// <summary>
		/// Clears the lists in place rather than replacing them. Group lists are the caller's own
		/// objects from ReceiveGroups, so those are emptied too; the null checks cover groups not
		/// yet received.
		/// </summary>
		public void ClearFriendData()
		{
			messagesChanged = false;
			Friends?.Clear();
			Avatars?.Clear();
			StatusMessages?.Clear();
			GetGroupNames()?.Clear();
			GetGroupIds()?.Clear();
			GetGroupTypes()?.Clear();
		}

		public bool ConsumeMessagesChanged()
		{
			bool result = messagesChanged;
			messagesChanged = false;
			return result;
		}

		public bool ConsumeProfileUpdated()
		{
			bool result = profileUpdated;
			profileUpdated = false;
			return result;
		}

		public void SetAuthStatus(AuthStatus status)
		{
			Authentication = status;
		}

		public void OnAuthenticated(Contact contact)
		{
			Authentication = AuthStatus.AUTH_SUCCESS;
			SetSelf(contact);
			profileUpdated = true;
		}

		/// <summary>
		/// Expects the self contact to be set. The panel image is updated only while the panel is
		/// visible.
		/// </summary>
		public void SetSelfAvatar(Texture2D picture)
		{
			GetSelf().Avatar.Picture = picture;
			ContactsPanel state = GetState<ContactsPanel>();
			if (state.IsVisible())
			{
				state.ImageOwn.SetTexture(picture);
			}
		}

		public void SetFriendAvatar(string username, Texture2D picture)
		{
			// Relies on unique usernames in Friends, since SingleOrDefault throws when two match.
			Contact contact = Friends.SingleOrDefault((Contact friend) => friend.Username == username);
			if (contact != null)
			{
				contact.Avatar.Picture = picture;
				// A new picture arrives at full alpha. If the contact was marked faded, Ratio is
				// set to 1 first so the toggle below fades the new pixels and sets Ratio back to
				// DefaultRatio.
				if (contact.Avatar.Ratio != 1f)
				{
					contact.Avatar.Ratio = 1f;
					ToggleAvatarFade(ref contact.Avatar);
				}
				listChanged = true;
			}
		}

		public void OnGaCommandError()
		{
			DebugLog.LogError("Received GA command error");
		}

		public void AddFriend(Contact contact)
		{
			// A username already in the list is ignored, which keeps lookups by username
			// unambiguous.
			if (Friends.Where((Contact friend) => friend.Username == contact.Username).Any())
			{
				return;
			}
			// Full alpha for online contacts that are not NO_FRIEND, otherwise DefaultRatio. Only
			// the marker is set here; no pixels change.
			contact.Avatar.Ratio = ((contact.Subscription != SubscriptionStatus.NO_FRIEND && contact.Presence != PresenceType.PT_OFFLINE) ? 1f : Contact.AvatarImage.DefaultRatio);
			Friends.Add(contact);
			UpdateStatusText(contact);
			SortFriends();
		}

		public void RemoveFriend(string username)
		{
			Contact contact = Friends.SingleOrDefault((Contact friend) => friend.Username == username);
			if (contact == null)
			{
				return;
			}
			Friends.Remove(contact);
			SortFriends();
		}

		public void UpdateFriend(Contact update)
		{
			// Copies the server fields but keeps the existing Avatar and Tags, so the picture and
			// chat history survive.
			Contact contact = Friends.SingleOrDefault((Contact friend) => friend.Username == update.Username);
			if (contact != null)
			{
				contact.DisplayName = update.DisplayName;
				contact.Subscription = update.Subscription;
				contact.Presence = update.Presence;
				contact.Group = update.Group;
				contact.ContactId = update.ContactId;
				contact.AvatarVersion = update.AvatarVersion;
				contact.StatusMessage = update.StatusMessage;
				contact.GroupKeys = update.GroupKeys;
				contact.GroupValues = update.GroupValues;
				// Toggles only when presence and ratio disagree. For example, an offline update on
				// a contact with Ratio 1 fades the avatar, and a second offline update leaves it
				// unchanged.
				if ((contact.Presence == PresenceType.PT_OFFLINE && contact.Avatar.Ratio != Contact.AvatarImage.DefaultRatio) || (contact.Presence != PresenceType.PT_OFFLINE && contact.Avatar.Ratio == Contact.AvatarImage.DefaultRatio))
				{
					ToggleAvatarFade(ref contact.Avatar);
				}
				UpdateStatusText(contact);
				SortFriends();
			}
			else if (update.Username == GetSelf().Username)
			{
				// An update for the user rather than a friend changes only these four fields and
				// signals the profile view.
				GetSelf().DisplayName = update.DisplayName;
				GetSelf().Subscription = update.Subscription;
				GetSelf().Presence = update.Presence;
				GetSelf().Group = update.Group;
				profileUpdated = true;
			}
		}

		/// <summary>
		/// Adopts the roster list itself. Contacts missing from it are dropped, and contacts found
		/// in the previous list by username keep their avatar and chat tags.
		/// </summary>
		public void ReceiveRoster(List<Contact> roster)
		{
			List<Contact> previous = Friends;
			Friends = roster;
			foreach (Contact item in Friends)
			{
				item.Avatar.Ratio = ((item.Subscription != SubscriptionStatus.NO_FRIEND && item.Presence != PresenceType.PT_OFFLINE) ? 1f : Contact.AvatarImage.DefaultRatio);
				Contact old = (from match in previous.Where((Contact friend) => friend.Username == item.Username)
					select match).FirstOrDefault();
				if (old != null)
				{
					if (item.Avatar.Ratio != old.Avatar.Ratio)
					{
						// Brings the reused picture's pixels in line with the new ratio. For
						// example, old Ratio DefaultRatio with new Ratio 1 divides the faded alpha
						// back before the old avatar is moved over.
						ToggleAvatarFade(ref old.Avatar);
					}
					item.Avatar = old.Avatar;
					item.Tags = old.Tags;
				}
				UpdateStatusText(item);
			}
			SortFriends();
		}

		public void OnLoginFailed(string reason)
		{
			DebugLog.LogError("ManagerGa.ReceivedLoginFailed not implemented");
		}

		public void OnLoginFailedById(int userId)
		{
			if (loginUserId == userId)
			{
				loginUserId = 0;
				DebugLog.LogError("ManagerGa.ReceivedLoginFailedById not implemented");
			}
			else
			{
				DebugLog.LogError("ManagerGa.ReceivedLoginFailedById: mismatching user ids");
			}
		}

		/// <summary>
		/// The tag carries the local time as hours and minutes. IsHidden moves the contact to the
		/// top in CompareContacts.
		/// </summary>
		public void AddChatMessage(string username, string message)
		{
			Contact contact = Friends.SingleOrDefault((Contact friend) => friend.Username == username);
			if (contact != null)
			{
				contact.Tags.Add(new Contact.ContactTag
				{
					IsImportant = true,
					Text = message,
					Category = System.DateTime.Now.ToString("HH:mm")
				});
				contact.IsHidden = true;
				messagesChanged = true;
				// New tags are appended, so removing the first TrimCount entries discards the
				// oldest messages once the count passes MaxMessages.
				if (contact.Tags.Count > Contact.MaxMessages)
				{
					contact.Tags.RemoveRange(0, Contact.TrimCount);
				}
				SortFriends();
			}
		}

		public void OnRegSuccess(int userId, string username)
		{
			DebugLog.LogError("ManagerGa.ReceivedRegSuccess not implemented");
		}

		public void OnRegUsernameAvailable(int result, string username)
		{
			DebugLog.LogError("ManagerGa.ReceivedRegUsernameAvailable not implemented");
		}

		/// <summary>
		/// Stores the given lists, not copies; they must be the same length and order for
		/// RequestSendMessage.
		/// </summary>
		public void ReceiveGroups(List<int> ids, List<string> types, List<string> names)
		{
			SetGroupIds(ids);
			SetGroupTypes(types);
			SetGroupNames(names);
		}

		public void ShowSearchResults(List<Contact> results)
		{
			// Sorts the caller's list in place, with the same ordering as Friends.
			results.Sort(CompareContacts);
			ContactsPanel state = GetState<ContactsPanel>();
			if (state.IsVisible())
			{
				state.ShowSearchResults(results);
			}
		}

		public void OnUserData(string username, string displayName, string email, bool first, bool second, string extra)
		{
			DebugLog.LogError("ManagerGa.ReceivedUserData not implemented");
		}

		public void OnUserLogin(int version, Contact contact)
		{
			// A version mismatch sets VERSION_ERROR first, so the Authenticate call below returns
			// without sending. A repeat login with the same username is ignored.
			CheckVersion(version);
			if (contact.Username != GetNickname())
			{
				SetNickname(contact.Username);
				SetSelf(contact);
				pendingUserId = -1;
				Authenticate();
			}
		}

		public void ResetSession()
		{
			// Drops the session state, then retries any login queued by LoginUserById.
			ClearFriendData();
			SetNickname(string.Empty);
			if (pendingUserId != -1)
			{
				LoginUserById(pendingUserId);
			}
		}

		public void CheckVersion(int version)
		{
			// Any mismatch, higher or lower, marks the session VERSION_ERROR, and Authenticate
			// then sends nothing.
			if (version != protocolVersion)
			{
				Authentication = AuthStatus.VERSION_ERROR;
			}
		}

		public bool ConsumeListChanged()
		{
			bool result = listChanged;
			listChanged = false;
			return result;
		}

		/// <summary>
		/// Each Request method passes one MessageParser message to connection.Send. The builder
		/// called, not the method name, decides what is sent.
		/// </summary>
		public void RequestLogin(string username)
		{
			connection.Send(MessageParser.BuildAdd(username));
		}

		public void RequestRegistration(string username)
		{
			connection.Send(MessageParser.BuildApprove(username));
		}

		public void RequestAuthentication(string first, string second, string third, string fourth, string fifth)
		{
			// The status is set before sending so UI sees PROCESSING while the reply is pending.
			Authentication = AuthStatus.PROCESSING;
			connection.Send(MessageParser.BuildAssociate(first, second, third, fourth, fifth));
		}

		public void RequestUserData(string username)
		{
			connection.Send(MessageParser.BuildCancel(username));
		}

		public void RequestAvatar(string username)
		{
			connection.Send(MessageParser.BuildDecline(username));
		}

		public void RequestGroups()
		{
			connection.Send(MessageParser.BuildGetRoster());
		}

		/// <summary>
		/// Called by Update on each reconnect edge.
		/// </summary>
		public void RequestOpenSession()
		{
			connection.Send(MessageParser.BuildGetVersion());
		}

		public void RequestSubscriptions()
		{
			connection.Send(MessageParser.BuildLogout());
		}

		public void RequestAddFriend(string username, string text)
		{
			connection.Send(MessageParser.BuildSendMessage(username, text));
		}

		public void RequestRemoveFriend(string username)
		{
			connection.Send(MessageParser.BuildRemove(username));
		}

		/// <summary>
		/// The group name is matched to its id and type by index, so the three group lists must
		/// stay the same length and order. An unknown name, or no group list yet, sends nothing.
		/// </summary>
		public void RequestSendMessage(string text, string groupName)
		{
			// A null group list counts as zero entries, so the loop body never runs.
			for (int i = 0; i < (GetGroupNames()?.Count ?? 0); i++)
			{
				if (GetGroupNames()[i] == groupName)
				{
					connection.Send(MessageParser.BuildSearch(GetGroupIds()[i], GetGroupTypes()[i], text));
					break;
				}
			}
		}

		public void RequestPresence(PresenceType presence, string status)
		{
			// The enum's numeric value goes into the message, so PresenceType values must not be
			// renumbered.
			connection.Send(MessageParser.BuildSetPresence((int)presence, status));
		}

		public void RequestLogout()
		{
			connection.Send(MessageParser.BuildUserLoggedOut());
		}

		/// <summary>
		/// Ordering keys in priority: contacts with new messages (IsHidden), then contacts not
		/// NO_FRIEND, then those not offline, then pending statuses before IS_FRIEND, then display
		/// name ignoring case. For example, two online friends "bob" and "Alice" sort Alice first.
		/// </summary>
		private static int CompareContacts(Contact first, Contact second)
		{
			if (first.IsHidden && !second.IsHidden)
			{
				return -1;
			}
			if (!first.IsHidden && second.IsHidden)
			{
				return 1;
			}
			if (first.Subscription != SubscriptionStatus.NO_FRIEND && second.Subscription == SubscriptionStatus.NO_FRIEND)
			{
				return -1;
			}
			if (first.Subscription == SubscriptionStatus.NO_FRIEND && second.Subscription != SubscriptionStatus.NO_FRIEND)
			{
				return 1;
			}
			if (first.Presence != PresenceType.PT_OFFLINE && second.Presence == PresenceType.PT_OFFLINE)
			{
				return -1;
			}
			if (first.Presence == PresenceType.PT_OFFLINE && second.Presence != PresenceType.PT_OFFLINE)
			{
				return 1;
			}
			if (first.Subscription == SubscriptionStatus.IS_FRIEND && second.Subscription != SubscriptionStatus.IS_FRIEND)
			{
				return 1;
			}
			if (first.Subscription != SubscriptionStatus.IS_FRIEND && second.Subscription == SubscriptionStatus.IS_FRIEND)
			{
				return -1;
			}
			return first.DisplayName.ToLower().CompareTo(second.DisplayName.ToLower());
		}

		private void LoginUserById(int userId)
		{
			// Does nothing while disconnected. Otherwise it queues the id, and an active login is
			// ended with the RequestSubscriptions message before the nickname is cleared.
			if (connection.IsConnected())
			{
				pendingUserId = userId;
				if (!string.IsNullOrEmpty(GetNickname()))
				{
					RequestSubscriptions();
					SetNickname(string.Empty);
				}
				DebugLog.LogError("ManagerGa.LoginXmppUser not implemented");
			}
		}

		/// <summary>
		/// Sends the profile nickname with account credentials. When offline, only the status is
		/// reset and nothing is sent; after a version error nothing changes.
		/// </summary>
		private void Authenticate()
		{
			if (Authentication == AuthStatus.VERSION_ERROR)
			{
				return;
			}
			if (GetState<ProfileState>().GetProfile().IsOnline)
			{
				// Storing the nickname here keeps Update's comparison from triggering another
				// authentication on the next frame.
				SetCurrentNickname(GetState<ProfileState>().GetProfile().Player.Nickname);
				AccountState state = GetState<AccountState>();
				connection.Send(MessageParser.BuildAuth(GetCurrentNickname(), state.AccountKey, state.Edition.Id));
				Authentication = AuthStatus.PROCESSING;
			}
			else
			{
				Authentication = AuthStatus.AUTH_UNDEFINED;
			}
		}

		private void SortFriends()
		{
			// Sets listChanged even when the order does not change, so any add, remove or update
			// repaints the list.
			Friends.Sort(CompareContacts);
			listChanged = true;
		}

		/// <summary>
		/// Fades by scaling each pixel's alpha, so calls must stay paired: an offline toggle
		/// multiplies alpha by DefaultRatio and the next one divides it back. Ratio records which
		/// side the picture is on. Without a picture only Ratio flips, so a picture arriving later
		/// is faded to match.
		/// </summary>
		private void ToggleAvatarFade(ref Contact.AvatarImage avatar)
		{
			// The ratio flips first, and the multiplier below depends on the new value, which
			// keeps fade and unfade paired.
			avatar.Ratio = ((avatar.Ratio != Contact.AvatarImage.DefaultRatio) ? Contact.AvatarImage.DefaultRatio : 1f);
			if (!(avatar.Picture == null))
			{
				// GetPixels needs a readable texture. Apply then uploads the edited pixels so the
				// change is shown.
				Color[] pixels = avatar.Picture.GetPixels();
				for (int i = 0; i < pixels.Length; i++)
				{
					ref Color reference = ref pixels[i];
					// Example: if DefaultRatio were 0.5, an alpha of 1 becomes 0.5 going offline
					// and returns to 1 coming online. Alpha lost to clamping or rounding is not
					// restored.
					reference.a *= ((avatar.Ratio != 1f) ? Contact.AvatarImage.DefaultRatio : (1f / Contact.AvatarImage.DefaultRatio));
				}
				avatar.Picture.SetPixels(pixels);
				avatar.Picture.Apply();
			}
		}

		private void UpdateStatusText(Contact contact)
		{
			// For the four pending subscription states, or for offline presence, Group is replaced
			// by a localized label keyed on the enum name, such as "GA.PT_OFFLINE". Other contacts
			// keep their server group.
			if (contact.Subscription == SubscriptionStatus.IS_REQUESTING_FRIENDSHIP || contact.Subscription == SubscriptionStatus.FRIENDSHIP_REQUESTED || contact.Subscription == SubscriptionStatus.FRIENDSHIP_DECLINED || contact.Subscription == SubscriptionStatus.FRIENDSHIP_REMOVED)
			{
				contact.Group = Localizer.Get("GA." + contact.Subscription);
			}
			else if (contact.Presence == PresenceType.PT_OFFLINE)
			{
				contact.Group = Localizer.Get("GA." + PresenceType.PT_OFFLINE);
			}
		}

		public enum AuthStatus
		{
			NOT_ASSOCIATED = 0,
			WRONG_ASSOCIATION = 1,
			ASSOCIATION_FAILED = 2,
			WRONG_PWD = 3,
			OTHER_EDITION = 4,
			VERSION_ERROR = 5,
			AUTH_SUCCESS = 6,
			AUTH_UNDEFINED = 7,
			PROCESSING = 8
		}

		public enum PresenceType
		{
			PT_OFFLINE = 0,
			PT_AVAILABLE = 1,
			PT_AWAY = 2
		}

		public enum SubscriptionStatus
		{
			IS_REQUESTING_FRIENDSHIP = 0,
			FRIENDSHIP_REQUESTED = 1,
			FRIENDSHIP_DECLINED = 2,
			FRIENDSHIP_REMOVED = 3,
			IS_FRIEND = 4,
			NO_FRIEND = 5
		}
	}
}
