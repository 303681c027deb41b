/*
 * Reads the user config from UserConfig.xml in the persistent data folder on the first GetConfig
 * call, keeps that one object, and on Save writes the same object back as XML.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Magic.Game.Common.User;

namespace c
{
/// <summary>
/// Loads the user config from Application.persistentDataPath on first use; Save() saves it.
/// </summary>
public class UserConfigState : State
{
	private XmlGameUserConfig config;

	private static string FilePath
	{
		get
		{
			return Path.Combine(UnityEngine.Application.persistentDataPath, "UserConfig.xml");
		}
	}

	public XmlUserConfig GetConfig()
	{
		// A missing, unreadable or malformed file gives a new default config, which is cached, so
		// the file is not read again.
		if (config == null)
		{
			try
			{
				using (StreamReader reader = new StreamReader(FilePath))
				{
					config = (XmlGameUserConfig)new XmlSerializer(typeof(XmlGameUserConfig)).Deserialize(reader);
				}
			}
			catch (Exception)
			{
				config = new XmlGameUserConfig();
			}
		}
		return config;
	}

	public void Save()
	{
		// Writes the cached object, so changes made to what GetConfig returned are saved. Only
		// IOException is logged; any other exception leaves this method.
		XmlGameUserConfig current = (XmlGameUserConfig)GetConfig();
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			using (StreamWriter writer = new StreamWriter(FilePath))
			{
				new XmlSerializer(typeof(XmlGameUserConfig)).Serialize(writer, current);
			}
		}
		catch (IOException e)
		{
			global::B.DebugLog.LogError("user config not saved: " + e.Message);
		}
	}
}
}
