/*
 * Translates between the chat server's text protocol and ChatManager calls. Outgoing commands are
 * built as a command word followed by space-separated fields, where strings are written
 * length-first by Encode and numbers as plain decimals. Incoming text goes to Dispatch, which
 * takes the first word and looks up its handler in the static table filled by the static
 * constructor. The handler then consumes the rest of the message through the shared ref-based
 * TryParse helpers and passes the result to the ChatManager state. Malformed fields are logged and
 * the message is dropped without calling ChatManager.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using B;

namespace App.Chat
{
	public static class MessageParser
	{
		/// <summary>
		/// Handlers take the message by ref because each parse helper cuts what it read off the
		/// front, leaving the unread remainder in the same variable.
		/// </summary>
		public delegate void MessageHandler(ref string message);
		
		/// <summary>
		/// Outgoing command words, assigned in the static constructor; they are public and not
		/// readonly, so whatever they hold when a Build method runs is what that method writes.
		/// </summary>
		public static string Add;
		public static string Approve;
		public static string Associate;
		public static string Auth;
		public static string Cancel;
		public static string Decline;
		public static string GetRoster;
		public static string GetSearchFields;
		public static string GetUserData;
		public static string GetVersion;
		public static string LoginUser;
		public static string LoginUserById;
		public static string LogoutUser;
		public static string SendMessage;
		public static string RegCheckUserName;
		public static string RegRegister;
		public static string Remove;
		public static string Search;
		public static string SetActiveStatus;
		public static string SetPresence;
		public static string UserLoggedOut;
		
		/// <summary>
		/// Keys are the incoming command words, matched case-sensitively by the dictionary's
		/// default comparer; a word not listed here makes Dispatch return false.
		/// </summary>
		private static Dictionary<string, MessageHandler> handlers;

		static MessageParser()
		{
			handlers = new Dictionary<string, MessageHandler>() { 
				{"commandError", OnCommandError},
				{"version", OnVersion},
				{"userLoggedIn", OnUserLoggedIn},
				{"userLoggedOut", OnUserLoggedOut},
				{"loginFailedById", OnLoginFailedById},
				{"loginFailed", OnLoginFailed},
				{"authSuccess", OnAuthSuccess},
				{"authFailed", OnAuthFailed},
				{"message", OnMessage},
				{"avatarChanged", OnAvatarChanged},
				{"fullRoster", OnFullRoster},
				{"entryAdded", OnEntryAdded},
				{"entryUpdated", OnEntryUpdated},
				{"entryRemoved", OnEntryRemoved},
				{"avatarUpdated", OnAvatarUpdated},
				{"searchFields", OnSearchFields},
				{"searchResult", OnSearchResult},
				{"gameIcons", OnGameIcons},
				{"userData", OnUserData},
				{"regUsernameAvailable", OnRegUsernameAvailable},
				{"regSuccess", OnRegSuccess},
			};
			
			Add = "add";
			Approve = "approve";
			Associate = "associate";
			Auth = "auth";
			Cancel = "cancel";
			Decline = "decline";
			GetRoster = "getRoster";
			GetSearchFields = "getSearchFields";
			GetUserData = "getUserData";
			GetVersion = "getVersion";
			LoginUser = "loginUser";
			LoginUserById = "loginUserById";
			LogoutUser = "logoutUser";
			SendMessage = "sendMessage";
			RegCheckUserName = "regCheckUserName";
			RegRegister = "regRegister";
			Remove = "remove";
			Search = "search";
			SetActiveStatus = "setActiveStatus";
			SetPresence = "setPresence";
			UserLoggedOut = "userLoggedOut";
		}
		
		// Command

		public static string BuildAdd(string userId)
		{
			// Example: BuildAdd("bob") gives "add 3 bob", and a null or empty id gives "add 0 ".
			return Add + " " + Encode(userId);
		}

		public static string BuildApprove(string userId)
		{
			return Approve + " " + Encode(userId);
		}

		public static string BuildAssociate(string first, string second, string third, string fourth, string fifth)
		{
			// Empty fields encode as "0 ", so the joined text gets a double space; the reader's
			// TrimStart after each string absorbs it.
			return Associate + " " + Encode(first) + " " + Encode(second) + " " + Encode(third) + " " + Encode(fourth) + " " + Encode(fifth);
		}

		public static string BuildAuth(string first, string second, string third)
		{
			return Auth + " " + Encode(first) + " " + Encode(second) + " " + Encode(third);
		}

		public static string BuildCancel(string userId)
		{
			return Cancel + " " + Encode(userId);
		}

		public static string BuildDecline(string userId)
		{
			return Decline + " " + Encode(userId);
		}

		public static string BuildGetRoster()
		{
			// The command word alone, with no fields or trailing space.
			return GetRoster;
		}

		public static string BuildGetSearchFields()
		{
			return GetSearchFields;
		}

		public static string BuildGetUserData()
		{
			return GetUserData;
		}

		public static string BuildGetVersion()
		{
			return GetVersion;
		}

		public static string BuildLoginUser(string username, string password)
		{
			return LoginUser + " " + Encode(username) + " " + Encode(password);
		}

		public static string BuildLoginUserById(int userId, string password)
		{
			// The numeric id is written as a bare decimal, not length-prefixed, so it is read back
			// as a single word.
			return LoginUserById + " " + userId + " " + Encode(password);
		}

		public static string BuildLogout()
		{
			return LogoutUser;
		}

		public static string BuildSendMessage(string userId, string text)
		{
			return SendMessage + " " + Encode(userId) + " " + Encode(text);
		}

		public static string BuildRegCheckUserName(string username)
		{
			return RegCheckUserName + " " + Encode(username);
		}

		public static string BuildRegRegister(string first, string second, string third, bool firstFlag, bool secondFlag, string fourth)
		{
			// The two flags are written as 1 or 0 between the encoded strings.
			return RegRegister + " " + Encode(first) + " " + Encode(second) + " " + Encode(third) + " " + (firstFlag ? 1 : 0) + " " + (secondFlag ? 1 : 0) + " " + Encode(fourth);
		}

		public static string BuildRemove(string userId)
		{
			return Remove + " " + Encode(userId);
		}

		public static string BuildSearch(int field, string first, string second)
		{
			// Example: BuildSearch(2, "ann", null) gives "search 2 3 ann 0 ".
			return Search + " " + field + " " + Encode(first) + " " + Encode(second);
		}

		public static string BuildSetActiveStatus(int status, string text)
		{
			return SetActiveStatus + " " + status + " " + Encode(text);
		}

		public static string BuildSetPresence(int presence, string text)
		{
			return SetPresence + " " + presence + " " + Encode(text);
		}

		public static string BuildUserLoggedOut()
		{
			return UserLoggedOut;
		}
		
		// Parser
		
		public static bool Dispatch(string message)
		{
			// Example: "version 12" sets commandName to "version" and leaves "12" for the handler;
			// a message with no space is all command word with an empty remainder. Returns false
			// only for an empty or null message or an unknown word; once a handler runs it returns
			// true even if that handler rejected its fields.
			string commandName = null;

			if (!TryParseWord(ref message, ref commandName))
			{
				return false;
			}
			
			MessageHandler command;
			
			if (handlers.TryGetValue(commandName, out command))
			{
				command(ref message);
				
				return true;
			}

			DebugLog.Log("MessageParser: failed to parse message " + commandName, null);
			
			return false;
		}

		private static bool TryParseInt(ref string text, ref int value)
		{
			bool success;

			try
			{
				// Convert.ToInt32 throws on non-numeric or out-of-range text, and the catch turns
				// every such failure into false; value is only changed on success.
				value = Convert.ToInt32(text);
				success = true;
			}
			catch
			{
				success = false;
			}

			return success;
		}

		private static string Encode(string value)
		{
			// Length counts UTF-16 characters, matching the Substring the reader uses; for example
			// "hi there" becomes "8 hi there". Null and empty both become "0 ".
			return (!string.IsNullOrEmpty(value)) ? value.Length + " " + value : "0 ";
		}

		private static bool TryParseString(ref string message, ref string value)
		{
			// The length word decides how many characters form the value, so spaces inside it
			// survive. Example: "5 a b c 3 xyz" yields "a b c" and leaves "3 xyz".
			int length = 0;
			
			if (TryParseNextInt(ref message, ref length) && TryTake(ref message, length, ref value))
			{
				// TrimStart drops the space before the next field; a final string keeps its
				// trailing spaces.
				message = message.TrimStart();
				
				return true;
			}
			
			return false;
		}
		
		private static bool TryParseNextInt(ref string message, ref int value)
		{
			string word = null;
			
			// No separator is needed here, so a number may be the last word of the message.
			return TryParseWord(ref message, ref word) && TryParseInt(ref word, ref value);
		}
			
		private static bool TryParseNextInt(ref string message, ref int value, bool requireSeparator)
		{
			string word = null;
			
			// With requireSeparator set, the number must be followed by a space, so it fails when
			// nothing comes after it.
			return TryParseWord(ref message, ref word, requireSeparator) && TryParseInt(ref word, ref value);
		}

		private static bool TryParseWord(ref string message, ref string word)
		{
			return TryParseWord(ref message, ref word, false);
		}
		
		private static bool TryParseWord(ref string message, ref string word, bool requireSeparator)
		{
			if (!string.IsNullOrEmpty(message))
			{
				// Splits at the first space; a leading space yields an empty word, which neither
				// TryParseInt nor any handler key accepts.
				int index = message.IndexOf(' ');
			
				if (index != -1)
				{
					word = message.Substring(0, index);
					// index + 1 removes the separator together with the word.
					message = message.Remove(0, index + 1);
					
					return true;
				}
				else if (!requireSeparator)
				{
					// Without a space the whole remainder is the word, unless the caller demanded
					// a separator.
					word = message;
					message = string.Empty;
					
					return true;
				}
			}
			
			return false;
		}
		
		private static bool TryTake(ref string message, int length, ref string value)
		{
			// Takes exactly length characters; a negative length or one longer than the remaining
			// text fails.
			if (!string.IsNullOrEmpty(message) && length > 0 && length <= message.Length)
			{
				value = message.Substring(0, length);
				message = message.Remove(0, length);
				
				return true;
			}
			
			// A zero length succeeds without touching value, so the caller's variable keeps
			// whatever it held before.
			return length == 0;
		}
			
		private static void OnAuthFailed(ref string message)
		{
			int status = 0;
			
			// Only 0 through 5 are accepted before the cast to AuthStatus.
			if (!TryParseNextInt(ref message, ref status) || status < 0 || status >= 6)
			{
				DebugLog.Log("MessageParser: invalid AuthFailed message received.", null);
				
				return;
			}
			
			State.GetState<ChatManager>().SetAuthStatus((ChatManager.AuthStatus) status);
		}
			
		private static void OnAuthSuccess(ref string message)
		{
			Contact contact;

			if (!TryParseContact(ref message, out contact))
			{
				DebugLog.Log("MessageParser: invalid AuthSuccess message received.", null);
				
				return;
			}
			
			State.GetState<ChatManager>().OnAuthenticated(contact);
		}
			
		private static void OnAvatarChanged(ref string message)
		{
			string image = null;
			
			if (!TryParseString(ref message, ref image))
			{
				DebugLog.Log("MessageParser: invalid TryParseAvatarChanged message received.", null);
				
				return;
			}
			
			// ParseImage returns null for unusable data, and that null is passed on unchanged.
			State.GetState<ChatManager>().SetSelfAvatar(ParseImage(image));
		}

		private static void OnAvatarUpdated(ref string message)
		{
			string userId = null;
			string image = null;
			
			if (!TryParseString(ref message, ref userId) || !TryParseString(ref message, ref image))
			{
				DebugLog.Log("MessageParser: invalid TryParseAvatarUpdate message received.", null);
				
				return;
			}
			
			State.GetState<ChatManager>().SetFriendAvatar(userId, ParseImage(image));
		}

		private static void OnCommandError(ref string message)
		{
			// Any text after the command word is ignored.
			State.GetState<ChatManager>().OnGaCommandError();
		}
		
		private static void OnEntryAdded(ref string message)
		{
			Contact contact;

			if (!TryParseContact(ref message, out contact))
			{
				DebugLog.Log("MessageParser: invalid EntryAdded message received.", null);
				
				return;
			}
			
			State.GetState<ChatManager>().AddFriend(contact);
		}

		private static void OnEntryRemoved(ref string message)
		{
			string userId = null;

			if (!TryParseString(ref message, ref userId))
			{
				DebugLog.Log("MessageParser: invalid EntryRemoved message received.", null);

				return;
			}
			
			State.GetState<ChatManager>().RemoveFriend(userId);
		}
		
		private static void OnEntryUpdated(ref string message)
		{
			Contact contact;

			if (!TryParseContact(ref message, out contact))
			{
				DebugLog.Log("MessageParser: invalid EntryUpdated message received.", null);
				
				return;
			}
			
			State.GetState<ChatManager>().UpdateFriend(contact);
		}

		private static void OnFullRoster(ref string message)
		{
			List<Contact> entries = new List<Contact>();
			
			// Contacts are read back to back until the text runs out; one bad entry drops the
			// whole roster, while an empty roster still calls ReceiveRoster with an empty list.
			while (!string.IsNullOrEmpty(message))
			{
				Contact contact;
				
				if (!TryParseContact(ref message, out contact))
				{
					DebugLog.Log("MessageParser: invalid FullRoster message received.", null);

					return;
				}
					
				entries.Add(contact);
			}
			
			State.GetState<ChatManager>().ReceiveRoster(entries);
		}

		private static void OnGameIcons(ref string message)
		{
			ChatManager manager = State.GetState<ChatManager>();
			
			// Both tables are cleared before parsing, so a malformed entry partway through leaves
			// only the entries read before it.
			manager.StatusMessages.Clear();
			manager.Avatars.Clear();
				
			while (!string.IsNullOrEmpty(message))
			{
				int gameId = 0;
				string key = null;
				string text = null;
				string image = null;
				
				if 
				(
					!TryParseNextInt(ref message, ref gameId, true) || 
					!TryParseString(ref message, ref key) || 
					!TryParseString(ref message, ref text) || 
					!TryParseString(ref message, ref image))
				{
					DebugLog.Log("MessageParser: invalid GameIcons message received.", null);

					return;
				}

				// Example: game id 12 with key "Chess" becomes "12_chess", the same form
				// TryParseContact builds for group keys.
				key = (gameId + "_" + key).ToLower(); 
					
				manager.StatusMessages[key] = text;
				manager.Avatars[key] = ParseImage(image);
			}
		}

		private static Texture2D ParseImage(string data)
		{
			byte[] bytes;

			// Invalid base64 is rejected like a non-square image below.
			try
			{
				bytes = Convert.FromBase64String(data ?? string.Empty);
			}
			catch (FormatException)
			{
				bytes = new byte[0];
			}
			// Expects square 4-byte-per-pixel data. Example: 1024 bytes gives 256 pixels, so the
			// image is 16x16. 1000 bytes gives a non-integer side and is rejected, as is no data.
			double size = Math.Sqrt(bytes.Length / 4f);

			if (size == 0 || size - Math.Truncate(size) != 0)
			{
				DebugLog.Log("MessageParser.ParseImage: failed", null);

				return null;
			}
			
			// Width and height are the integer side found above; mipmaps are requested here and
			// rebuilt by Apply(true) once every pixel is set.
			Texture2D texture = new Texture2D((int) size, (int) size, TextureFormat.ARGB32, true)
			{
				anisoLevel = 0,
				
				filterMode = FilterMode.Trilinear
			};
			int index = 0;
			
			// Rows are filled from the highest y down because Texture2D row 0 is the bottom, so
			// the first bytes form the top row.
			for (int y = texture.height - 1; y >= 0; y--)
			{
				for (int x = 0; x < texture.width; x++)
				{
					// Four bytes per pixel go to red, green, blue and alpha in that order, relying
					// on C#'s left-to-right argument evaluation; each byte is shifted by 128
					// modulo 256, so 0 maps to 128/255, 128 to 0 and 255 to 127/255.
					texture.SetPixel(x, y, new Color((bytes[index++] + 128) % 256 / 255f, (bytes[index++] + 128) % 256 / 255f, (bytes[index++] + 128) % 256 / 255f, (bytes[index++] + 128) % 256 / 255f));
				}
			}
			
			texture.Apply(true);
			
			return texture;
		}

		private static void OnLoginFailed(ref string message)
		{
			string reason = null;
			
			if (!TryParseString(ref message, ref reason))
			{
				DebugLog.Log("MessageParser: invalid LoginFailed message received.", null);
				
				return;
			}
			
			State.GetState<ChatManager>().OnLoginFailed(reason);
		}
		
		private static void OnLoginFailedById(ref string message)
		{
			int reason = 0;
			
			// The reason is read as a number here, unlike the length-prefixed text OnLoginFailed
			// reads.
			if (!TryParseNextInt(ref message, ref reason))
			{
				DebugLog.Log("MessageParser: invalid LoginFailedById message received.", null);
				
				return;
			}
			
			State.GetState<ChatManager>().OnLoginFailedById(reason);
		}

		private static void OnMessage(ref string message)
		{
			string userId = null;
			string text = null;
			
			if (!TryParseString(ref message, ref userId) || !TryParseString(ref message, ref text))
			{
				DebugLog.Log("MessageParser: invalid MessageIn message received.", null);

				return;
			}
			
			State.GetState<ChatManager>().AddChatMessage(userId, text);
		}

		private static void OnRegSuccess(ref string message)
		{
			int result = 0;
			string text = null;
			
			// The result must be followed by a space because a string field comes after it.
			if (!TryParseNextInt(ref message, ref result, true) || !TryParseString(ref message, ref text))
			{
				DebugLog.Log("MessageParser: invalid RegSuccess message received.", null);
				
				return;
			}
			
			State.GetState<ChatManager>().OnRegSuccess(result, text);
		}

		private static void OnRegUsernameAvailable(ref string message)
		{
			int result = 0;
			string text = null;

			if (!TryParseNextInt(ref message, ref result, true) || !TryParseString(ref message, ref text))
			{
				DebugLog.Log("MessageParser: invalid RegUsernameAvailable message received.", null);

				return;
			}
						
			State.GetState<ChatManager>().OnRegUsernameAvailable(result, text);
		}

		private static void OnSearchFields(ref string message)
		{
			int value = 0;
			string name = null;
			string description = null;
			
			List<int> values = new List<int>();
			List<string> names = new List<string>();
			List<string> descriptions = new List<string>();
			
			while (!string.IsNullOrEmpty(message))
			{
				// Each entry is a number, a name and a description; name and description are
				// declared outside the loop, so a zero-length field keeps the previous entry's
				// text.
				if (!TryParseNextInt(ref message, ref value, true) || !TryParseString(ref message, ref name) || !TryParseString(ref message, ref description))
				{
					DebugLog.Log("MessageParser: invalid SearchFields message received.", null);

					return;
				}
				
				// The entry named "all" gets a localized description in place of the server's
				// text.
				if (name == "all")
				{
					description = Localizer.Get("GA_all");
				}
				
				values.Add(value);
				names.Add(name);
				descriptions.Add(description);				
			}
			
			// The three lists stay aligned by index, one element per entry.
			State.GetState<ChatManager>().ReceiveGroups(values, names, descriptions);
		}

		private static void OnSearchResult(ref string message)
		{
			List<Contact> relations = new List<Contact>();
			
			while (!string.IsNullOrEmpty(message))
			{
				Contact contact;
				
				if (!TryParseContact(ref message, out contact))
				{
					DebugLog.Log("MessageParser: invalid SearchResult message received.", null);
					
					return;
				}
					
				relations.Add(contact);
			}
			
			State.GetState<ChatManager>().ShowSearchResults(relations);
		}

		private static void OnUserData(ref string message)
		{
			string nickname = null;
			string firstName = null;
			string secondName = null;
			
			int firstFlag = 0;
			int secondFlag = 0;
			
			string extra = null;
			
			// Fields arrive as nickname, two names, two numeric flags and a final string; each
			// flag counts as true only when it is exactly 1.
			if 
			(
				!TryParseString(ref message, ref nickname) || 
				!TryParseString(ref message, ref firstName) || 
				!TryParseString(ref message, ref secondName) || 
				!TryParseNextInt(ref message, ref firstFlag, true) || 
				!TryParseNextInt(ref message, ref secondFlag, true) || 
				!TryParseString(ref message, ref extra)
			)
			{
				DebugLog.Log("MessageParser: invalid UserData message received.", null);

				return;
			}
			
			State.GetState<ChatManager>().OnUserData(nickname, firstName, secondName, firstFlag == 1, secondFlag == 1, extra);
		}

		private static void OnUserLoggedIn(ref string message)
		{
			int gameId = 0;
			Contact contact;
			
			// The game id precedes the contact fields and must be followed by a space.
			if (!TryParseNextInt(ref message, ref gameId, true) || !TryParseContact(ref message, out contact))
			{
				DebugLog.Log("MessageParser: invalid UserLoggedIn message received.", null);

				return;
			}
			
			State.GetState<ChatManager>().OnUserLogin(gameId, contact);
		}

		private static void OnUserLoggedOut(ref string message)
		{
			// Any text after the command word is ignored.
			State.GetState<ChatManager>().ResetSession();
		}

		private static void OnVersion(ref string message)
		{
			int version = -1;
			
			if (!TryParseNextInt(ref message, ref version))
			{
				DebugLog.Log("MessageParser: invalid version message received.", null);

				return;
			}

			State.GetState<ChatManager>().CheckVersion(version);
		}

		private static bool TryParseContact(ref string message, out Contact contact)
		{
			// Reads one contact in a fixed order: username, display name, subscription, presence,
			// group, contact id, avatar version, status message, then a group count and that many
			// group entries. The contact is allocated up front, so the out value is non-null even
			// on failure; callers skip it when false is returned.
			int groupCount = 0;
			int subscription = 0;
			int presence = 0;
			
			contact = new Contact();

			// The group count is read without requiring a separator, so a contact with no groups
			// may end the message; a negative count fails.
			if 
			(
				!TryParseString(ref message, ref contact.Username) ||
				!TryParseString(ref message, ref contact.DisplayName) || 
				!TryParseNextInt(ref message, ref subscription, true) || 
				!TryParseNextInt(ref message, ref presence, true) || 
				!TryParseString(ref message, ref contact.Group) || 
				!TryParseNextInt(ref message, ref contact.ContactId, true) || 
				!TryParseNextInt(ref message, ref contact.AvatarVersion, true) || 
				!TryParseString(ref message, ref contact.StatusMessage) || 
				!TryParseNextInt(ref message, ref groupCount) ||
				groupCount < 0
			)
			{
				return false;
			}
			
			contact.Subscription = (ChatManager.SubscriptionStatus) subscription;
			contact.Presence = (ChatManager.PresenceType) presence;
			contact.GroupKeys = new List<string>();
			contact.GroupValues = new List<string>();
			
			// Each group entry is a game id, a key and a value; any bad entry fails the whole
			// contact.
			for (int index = 0; index < groupCount; index++)
			{
				int gameId = 0;
				string key = string.Empty;
				string value = null;
				
				if (!TryParseNextInt(ref message, ref gameId, true) || !TryParseString(ref message, ref key) || !TryParseString(ref message, ref value))
				{
					return false;
				}
				
				// Keys become game id, underscore and lowercased key, paired by index with
				// GroupValues.
				contact.GroupKeys.Add(gameId + "_" + key.ToLower());
				contact.GroupValues.Add(value);
			}

			return true;
		}
	}
}
