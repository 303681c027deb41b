/*
 * Holds one chat contact as public fields; the message parser creates it and fills its names, ids,
 * presence, subscription, group and status text from one roster entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Chat
{
	public class Contact
	{
		public int ContactId;
		
		public string StatusMessage;
		
		public int AvatarVersion;

		public string Username;

		public string Nickname;

		public string DisplayName;

		/// <summary>
		/// Paired by index with GroupValues; the parser stores each key as game id, underscore and
		/// lowercased key, for example 7_rank.
		/// </summary>
		public List<string> GroupKeys;

		public List<string> GroupValues;
		
		public bool IsHidden;
		
		public string Group;

		public ChatManager.PresenceType Presence;

		public ChatManager.SubscriptionStatus Subscription;

		public List<ContactTag> Tags = new List<ContactTag>();
		
		public Contact.AvatarImage Avatar;
		
		public static int MaxNameLength = 50;

		public static int MaxTextLength = 500;

		public static int MaxMessages = 500;

		public static int TrimCount = 50;
		
		public struct ContactTag
		{
			public bool IsImportant;

			public string Text;
			
			public string Category;
		}
		
		public struct AvatarImage
		{
			public static float DefaultRatio = 0.3f;
			
			public Texture2D Picture;

			public float Ratio;
		}
	}
}
