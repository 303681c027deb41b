using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

using TUI;



/// <summary>
/// Serialized under the type name ProjectSectionApplication, so renaming the class does not change
/// the XML, but renaming a field does change its attribute name, and existing files lose that value
/// on load.
/// </summary>
[System.Xml.Serialization.XmlType("ProjectSectionApplication")]
public class XmlProjectSectionApplication : XmlSection
{
	/// <summary>
	/// Indicates if their must be an AndroidBuildSubtarget for each support bundle of the APK file
	/// <para>Value set at project creation (see XmlConfigDefinition.cs)</para>
	/// </summary>
	[XmlAttribute]
	public bool[] BsAndroidBuildSubtarget;

	/// <summary>
	///	Indicates the password of the keystore
	/// <para>Value set at project creation (see XmlConfigDefinition.cs)</para>
	/// </summary>
	public string BsAndroidKeystorePassword;

	/// <summary>
	///	Indicates if a version with changed bundles is created. When true, a projects_version.xml file is created
	/// <para>true by default</para>
	/// </summary>
	[XmlAttribute]
	public bool BsBuildBundles = true;

	/// <summary>
	///	Indicates if a new version must be created by the build
	/// </summary>
	[XmlAttribute]
	public bool BsBuildCreateNewVersion;

	/// <summary>
	///	Indicates if the project settings must be embedded in prefabs data
	/// </summary>
	[XmlAttribute]
	public bool BsBuildEmbedProjectSettings;

	/// <summary>
	///	Indicates if the Game Framework must be build with obfuscated script names <c>(see XmlProjectOpenFile::Create)</c>
	/// </summary>
	[XmlAttribute]
	public bool BsBuildObfuscate;

	/// <summary>
	///	Indicates the updater link or path containing next version files and version infos
	/// </summary>
	[XmlAttribute]
	public string BsBuildVersionPath;

	/// <summary>
	///	Indicates if the version to build must contain a new version number
	/// <para>true by default</para>
	/// </summary>
	[XmlAttribute]
	public bool BsBuildMandatoryVersion = true;
	
	/// <summary>
	///	Indicates the platform to build
	/// </summary>
	[XmlAttribute]
	public MagicBuildTarget BsPlatform = MagicBuildTarget.StandaloneWindows;
	
	/// <summary>
	///	Indicates if the build is an emulation build (without new version and other settings than 'Server = DEV')
	/// </summary>
	[XmlAttribute]
	public bool BsEmulationBuild;

	/// <summary>
	///	Indicates if profiling is enabled for the build
	/// </summary>
	[XmlAttribute]
	public bool BsProfiling;

	/// <summary>
	///	Indicates the package to build
	/// </summary>
	[XmlAttribute]
	public string BsSelectedPackage;

	/// <summary>
	///	Indicates if the project has <c>BC</c> modifications
	/// </summary>
	[XmlAttribute]
	public bool BsToggleBuild;

	/// <summary>
	/// Indicates if their are changed bundles
	/// </summary>
	[XmlAttribute]
	public bool BsToggleChangedBundles;
	
	/// <summary>
	///	Indicates if the build process must use a specified platform
	/// </summary>
	[XmlAttribute]
	public bool BsTogglePlatform;

	/// <summary>
	///	Indicates if the version to build must contain MD5 informations of the main package
	/// <para>true by default</para>
	/// </summary>
	[XmlAttribute]
	public bool BsTogglePackage = true;

	/// <summary>
	///	Indicates if the version to build contains MD5 informations of the main package
	/// <para>true by default</para>
	/// </summary>
	[XmlAttribute]
	public bool BsVersionWithChangedMainPackage = true;

	/// <summary>
	/// Indicates if their are bundles that must not be rebuilt
	/// </summary>
	[XmlArray]
	public List<string> BsUnchangedBundles;

	/// <summary>
	///	[DEVELOPMENT ONLY] Indicates if the developer build of the apk forces DiGA Store visibility (even when with key 0)
	/// </summary>
	[XmlAttribute]
	public bool GsDeveloperForceDiga;

	/// <summary>
	///	Indicates if developer mode is enabled
	/// </summary>
	[XmlAttribute]
	public bool GsDeveloperMode;
	
	/// <summary>
	///	Indicates if the GUI borders are displayed
	/// </summary>
	[XmlAttribute]
	public bool GsGuiDebugBorder;
	
	/// <summary>
	///	Indicates if the GUI builder must display tips about elements placement
	/// </summary>
	[XmlAttribute]
	public bool GsGuiDebugText;
	
	/// <summary>
	///	Indicates if GUI are hidden
	/// </summary>
	[XmlAttribute]
	public bool GsGuiHide;
	
	/// <summary>
	///	Indicates the number of versions what were created since the project started
	/// <para>1 by default</para>
	/// </summary>
	[XmlAttribute]
	public int GsEditorMainBundleVersion = 1;

	/// <summary>
	///	Indicates if the Game Manager must activate UpdateManager logic
	/// <para>true by default</para>
	/// </summary>
	[XmlAttribute]
	public bool GsEnableUpdateManager = true;
	
	/// <summary>
	///	Indicates if the Free Editor blocks the game version (not release version)
	/// <para>true by default</para>
	/// </summary>
	[XmlAttribute]
	public bool GsIsFreeEditor = true;

	/// <summary>
	///	Indicates which log categories are enabled for the current build
	/// </summary>
	[XmlAttribute]
	public bool[] GsLogCategories;
	
	/// <summary>
	///	Indicates if user has enabled Logs
	/// </summary>
	[XmlAttribute]
	public bool GsToggleLogCategories;
	
	/// <summary>
	///	Indicates the server to use
	/// </summary>
	[XmlAttribute]
	public MagicUpdateServer GsUpdateServer;

	/// <summary>
	///	Indicates which server to use
	/// </summary>
	[XmlAttribute]
	public ServerType GsServer;

	/// <summary>
	///	Indicates the Platform::SimulatePreparationFile simulation parameters
	/// </summary>
	[XmlAttribute]
	public string GsSimulateInvalidBundles;

	/// <summary>
	///	Indicates the Platform::SimulatePreparationFile simulation parameters
	/// </summary>
	[XmlAttribute]
	public float GsSimulateLoadDelay;
	
	/// <summary>
	///	Indicates if the game can display GUI
	/// </summary>
	[XmlAttribute]
	public bool GsToggleGui;
	
	/// <summary>
	///	The tab index in project settings
	/// </summary>
	[XmlAttribute]
	public int TabIndex;

	/// <summary>
	/// Outside the editor the constructor changes nothing, and the field initializers alone apply:
	/// for example BsBuildBundles, BsBuildMandatoryVersion, BsTogglePackage, GsEnableUpdateManager
	/// and GsIsFreeEditor true, GsEditorMainBundleVersion 1 and BsPlatform StandaloneWindows.
	/// Arrays, lists and strings stay null until the XML fills them, so readers of
	/// BsAndroidBuildSubtarget, GsLogCategories or BsUnchangedBundles must allow for null.
	/// </summary>
	public XmlProjectSectionApplication()
	{
		// The editor check runs inside the constructor, so it decides the defaults of every new
		// instance, including ones built by XmlSerializer before it reads a file; values present
		// in the XML then overwrite these, while attributes absent from the file keep the editor
		// defaults.
		if (UnityEngine.Application.isEditor)
		{
			// In the editor a new section starts in developer mode, pointed at the development
			// update server and game server, with the UpdateManager logic off, so editor sessions
			// do not check for updates against a live server.
			GsDeveloperMode = true;
			GsEnableUpdateManager = false;
			GsUpdateServer = MagicUpdateServer.DEV;
			GsServer = ServerType.DEV;
			// Only the editor sets embedding to true; outside the editor the field keeps the false
			// default of bool unless the loaded XML sets it.
			BsBuildEmbedProjectSettings = true;
		}
	}
}
