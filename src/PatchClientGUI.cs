/*
 * Runs a self-updating game launcher as one Unity component. It reads a local key=value settings
 * file and asks a patch server for the latest version. It then downloads a torrent file over HTTP
 * (and, when the torrent manager is enabled, the patch payload through it), unzips and applies the
 * patch, and finally starts the game or stays open to seed. The Start coroutine is the hub: it
 * loops, re-reading settings and re-querying the server, and yields to DownloadPatchFile,
 * InstallPatch or InstallPatchClient, then StartGame or StartSeeding. All of these report through
 * shared fields such as m_currentPatchStatus, m_statusText and m_errorMessage, which Update copies
 * into the labels every frame. SetError signals failure by setting the status to failed, and every
 * caller checks that status after each yielded step; PID files and a recently written process file
 * keep a second launcher or game instance from running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using UnityEngine;
using ZipUtils = ZipUtil;
using Debug = UnityEngine.Debug;

public class PatchClientGUI : MonoBehaviour
{
	/// <summary>
	/// When true, ApplyPatch logs an MD5 of each edited file before and after the delta is applied.
	/// </summary>
	private bool DEBUG_LOGGING;
	/// <summary>
	/// Extension of unzippable game patch files; offline patch lookup builds names with it, and
	/// cleanup maps each kept or deleted torrent to its payload by swapping to it.
	/// </summary>
	private static string kPatchExtension = ".sotapatch";
	private static string kPatcherName = "Shroud of the Avatar - Launcher";
	private static string kPatcherNameApp = kPatcherName + ".app";
	/// <summary>
	/// The folder holding this file also holds the xdelta3 binary and the Certs/ folder, which
	/// GetPatchBin and the certificate callback find by stripping this name off m_settingsFilePath.
	/// </summary>
	private static string kPatcherSettingsFile = "patchsettings.txt";
	/// <summary>
	/// Read from the game data folder; its first line, when present, overrides the thisVersion
	/// value from the settings file.
	/// </summary>
	private static string kGameVersionFile = "gameversion.txt";
	/// <summary>
	/// Name of the action list inside each unzipped game patch that ProcessUpdateData walks line by
	/// line.
	/// </summary>
	private static string kPatchDataFilename = "PATCHDATA.M2H";
	private static string kGameName = "Shroud of the Avatar";

	// can be used on any platform that matches the executable naming convention [kPatcherName.X], or in some situations specifically for
	// Mac [kPatcherName.app]
	private static string kPatcherNameExecutableMatchingPattern = IsMac()?kPatcherNameApp:kPatcherName + "." + (IsLinux()?(IntPtr.Size == 8)?"*64":"*86":"*");

	/// <summary>
	/// Fixed launcher window size applied in Awake, windowed.
	/// </summary>
	public static int kPatcherResolutionWidth = 550;
	public static int kPatcherResolutionHeight = 302;

	/// <summary>
	/// A BuildTarget containing this text marks the settings as belonging to the launcher itself
	/// rather than the game (see BuildTargetIsPatcher); cleanup also uses it in the patcher zip
	/// file pattern.
	/// </summary>
	private static string kPatcherBuildTargetAddition = "Patcher";
	/// <summary>
	/// Extension a finished torrent's destination is renamed to when BuildTarget is a patcher
	/// target, instead of kPatchExtension.
	/// </summary>
	private static string kPatcherBuildTargetFileExtension = ".zip";

	/// <summary>
	/// Game data folder relative to the shared directory; the OSX variant lies inside the game's
	/// app bundle.
	/// </summary>
	private static string kGameDataDirectory = kGameName + "_Data/";
	private static string kGameDataDirectoryOSX = kGameName + ".app/Contents/Data/";

	/// <summary>
	/// Launcher data folder that holds the settings file, relative to the working directory set by
	/// EnsureWDIsWherePatcherIs.
	/// </summary>
	private static string kPatcherDataFolder = kPatcherName + "_Data/";
	private static string kPatcherDataFolderOSX = kPatcherNameApp + "/Contents/Data/";

	/// <summary>
	/// Downloaded torrent files are saved in the downloads folder as
	/// {BuildTarget}_{thisVersion}_{patchVersion} plus this extension.
	/// </summary>
	private static string kTorrentExtension = ".torrent";

	/// <summary>
	/// InstallPatch writes {patchVersion}.start before applying a patch and deletes it afterwards,
	/// so a marker left over at startup means an apply was interrupted.
	/// </summary>
	private static string kPatchStartFileExtension = ".start";

	/// <summary>
	/// Pages opened in the system browser by the patch notes, instructions and upgrade buttons.
	/// </summary>
	private static string kPatchNotesURL = "https://www.game-portal.example/?page_id=32989";
	private static string kInstructionsURL = "https://www.game-portal.example/playerguide";
	private static string kUpgradeAddonsURL = "https://www.game-portal.example/?page_id=60538";
	private static string kUpgradeAddonsURLBlackSun = "https://partner-shop.example/shop/addons";

	/// <summary>
	/// Companion Windows libraries that DeleteGame removes from the working directory together with
	/// the game executable.
	/// </summary>
	private static string kWin32SteamDLLString = "steam_api.dll";
	private static string kWin64SteamDLLString = "steam_api64.dll";

	private static string kWinUnityPlayerDLLString = "UnityPlayer.dll";

	/// <summary>
	/// patchVersion value from the server meaning no patch exists for this target; ValidPatchPath
	/// rejects it and Start then wipes the game files.
	/// </summary>
	private static string kNoPatchAvailableResponse = "-1";

	/// <summary>
	/// Launcher builds are unzipped here under the system temp folder; PatchClientTMPFolder creates
	/// it on demand and DeleteGame removes it.
	/// </summary>
	private static string kPatchClientTempPath = Path.GetTempPath() + "PatchClientTMP/";

	/// <summary>
	/// Raised with allowIgnore set, so the user can choose to go on despite low disk space.
	/// </summary>
	private static ILocString kErrorMessageNotEnoughDiskSpace = new LocString(new LocId("c5ad24d1"), "Not enough free disk space to update game.  Please free space on your install drive.  Shroud of the Avatar requires extra free space for updated game data as well as temporary space during the patching process.");

	[DllImport("user32.dll")]
	public static extern bool SetWindowText(IntPtr hwnd, String lpString);

	[DllImport("user32.dll")]
	public static extern IntPtr FindWindow(string className, string windowName);

	/// <summary>
	/// Handshake between SetError and a coroutine waiting on an ignorable error:
	/// SetError(allowIgnore: true) sets WaitingForResponse, the ignore button sets YesIgnore, retry
	/// or restart sets NoIgnoreResponse, and non-ignorable errors set IgnoreNotAllowed.
	/// </summary>
	private enum ErrorIgnoreState
	{
		NoError,
		IgnoreNotAllowed,
		WaitingForResponse,
		YesIgnore,
		NoIgnoreResponse
	}

	/// <summary>
	/// Numbering starts at 1 so each value doubles as the step number in Update's "Step n/m" label;
	/// failed must stay last, because Update takes failed - 1 as the step count (6 here).
	/// </summary>
	private enum PatchStatus
	{
		readingsettingsfile = 1,
		getlatestversioninfo,
		downloading,
		unzipping,
		applying,
		startinggame,
		failed
	};

	/// <summary>
	/// Fired by the CurrentProgressPercent setter with the overall progress as a fraction from 0 to
	/// 1.
	/// </summary>
	public delegate void ProgressChangedHandler(float currentProgressPercent);
	public static event ProgressChangedHandler ProgressChanged;

	/// <summary>
	/// Cleared by ApplicationClosePatchClient, so quits the launcher starts itself skip the
	/// confirmation dialog in OnApplicationQuit.
	/// </summary>
	private bool m_showWarningOnExit = true;
	/// <summary>
	/// Relative to the working directory; Awake picks it by platform and leaves it null on unknown
	/// platforms.
	/// </summary>
	private string m_settingsFilePath;
	/// <summary>
	/// Always ends with "/", so kGameVersionFile can be appended directly.
	/// </summary>
	private string m_gameDataPath;
	private string m_gameVersionFilePath;
	private PatchClientPreferences m_patchClientPreferences;
	/// <summary>
	/// Shared by all coroutines; SetError sets failed, and each coroutine checks for failed after
	/// every yielded step before going on.
	/// </summary>
	private PatchStatus m_currentPatchStatus;
	private ILocString m_statusText;
	private ILocString m_statusTextLine2;
	private ILocString m_headlineText;
	private float m_currentProgressPercent;
	/// <summary>
	/// Overall bar from 0 to 1: the version query and download fill 0 to 0.6
	/// (kDownloadMaxProgress), unzipping adds up to 0.25 more, and seeding pins it at 1; every
	/// assignment also raises ProgressChanged.
	/// </summary>
	private float CurrentProgressPercent
	{
		get { return m_currentProgressPercent; }
		set
		{
			m_currentProgressPercent = value;
			if (ProgressChanged != null)
			{
				ProgressChanged(m_currentProgressPercent);
			}
		}
	}

	// Used to compute the total download time of the patch from torrent resources
	private float m_downloadProgressPercent;
	/// <summary>
	/// Previous sample used by webClient_DownloadProgressChanged to turn byte counts into a speed;
	/// DownloadPatchFile resets both at the start of each download.
	/// </summary>
	private long m_bytesDownloadedLastUpdate;
	private DateTime m_timeBytesLastUpdated;
	/// <summary>
	/// MinValue means no game has been started; GameRunningOrStartedRecently refuses launches
	/// within 15 seconds of this time.
	/// </summary>
	private DateTime m_timeGameLastStarted = DateTime.MinValue;

	//for logging
	private DateTime m_patchDownloadStartTime = DateTime.MinValue;
	/// <summary>
	/// Set only on the torrent path once polling ends; InstallPatch divides by its seconds for the
	/// average speed metric.
	/// </summary>
	private TimeSpan m_patchDownloadTime = TimeSpan.MinValue;
	private DateTime m_patchApplicationStartTime = DateTime.MinValue;

	private double m_webClientDLSpeedBytesSecond;
	/// <summary>
	/// A non-empty text here after a download marks that download as failed; DownloadPatchFile sets
	/// it to null before each attempt.
	/// </summary>
	private ILocString m_downloadErrorString;

	private ILocString m_errorMessage;
	/// <summary>
	/// External process started by ExecuteExternal; process_Exited clears the flag, and
	/// OnApplicationQuit kills the process if it is still marked running.
	/// </summary>
	private bool m_xDeltaRunning = false;
	private Process m_xDeltaProcess = null;
	/// <summary>
	/// StartSeeding loops while this is true; restart paths and OnApplicationQuit clear it so the
	/// loop ends on its next frame.
	/// </summary>
	private bool m_inSeedingMode = false;
	/// <summary>
	/// Launch request: Start ends with StartGame when set, else with StartSeeding; StartGame clears
	/// it on entry.
	/// </summary>
	private bool m_startGameAtEndOfStartRoutine;
	private NetworkLogging m_networkLogging;
	private ErrorIgnoreState m_errorIgnoreState;
	/// <summary>
	/// Guard so only one Start coroutine runs the patch loop; set inside Start and cleared in its
	/// finally block.
	/// </summary>
	private bool m_startRoutineRunning = false;
	/// <summary>
	/// Result of the last CheckForRunningGameInstances call.
	/// </summary>
	private bool m_isGameInstanceRunning = false;
	/// <summary>
	/// Size of the last torrent payload in whole megabytes, used by the disk space check and by the
	/// metrics in InstallPatch.
	/// </summary>
	private int m_patchSizeMB;

	/// <summary>
	/// Scene references assigned in the Unity inspector; Awake wires their events.
	/// </summary>
	[SerializeField]
	private ConfirmationDialogUI m_exitWhilePatchingConfirmationDialog;
	[SerializeField]
	private DialogUI m_upgradeAndAddonDialog;
	[SerializeField]
	private UIButton m_upgradeAndAddonButton;
	[SerializeField]
	private DialogUI m_patchInfoDialog;
	[SerializeField]
	private UILabel m_patchInfoHeadline;
	[SerializeField]
	private UILabel m_patchInfoStatusLabel;
	[SerializeField]
	private UILabel m_patchInfoDownloadSpeedLabel;
	[SerializeField]
	private UILabel m_patchInfoStepLabel;
	[SerializeField]
	private ToggleController m_patchingToggleController;
	[SerializeField]
	private UIButton m_launchGameButton;
	[SerializeField]
	private UILabel m_seedingTotalLabel;
	[SerializeField]
	private UILabel m_seedingDownloadSpeedLabel;
	[SerializeField]
	private UILabel m_seedingUploadSpeedLabel;
	[SerializeField]
	private ToggleController m_seedingToggleController;
	[SerializeField]
	private UIButton m_seedingButton;
	[SerializeField]
	private DialogUI m_errorDialog;
	[SerializeField]
	private UILabel m_errorDialogInfoString;
	[SerializeField]
	private UIButton m_retryButton;
	[SerializeField]
	private UIButton m_forceLaunchButton;
	[SerializeField]
	private ToggleController m_forceLaunchButtonToggleController;
	[SerializeField]
	private UIButton m_ignoreErrorButton;
	[SerializeField]
	private ToggleController m_ignoreErrorButtonToggleController;
	[SerializeField]
	private UITexture m_backgroundTexture;
	[SerializeField]
	private UIButton m_patchNotesButton;
	[SerializeField]
	private UIButton m_instructionsButton;
	[SerializeField]
	private DialogUI m_optionsDialog;
	[SerializeField]
	private UIButton m_optionsButton;
	[SerializeField]
	private UIButton m_optionsCloseButton;
	[SerializeField]
	private UIToggle m_enableP2PCheckbox;
	[SerializeField]
	private UIInput m_maxUploadInput;
	[SerializeField]
	private UIInput m_p2pListenPortInput;
	[SerializeField]
	private UIToggle m_closeOnPlayCheckbox;
	[SerializeField]
	private UIToggle m_enableBorderlessWindowModeCheckbox;
	[SerializeField]
	private ToggleController m_borderlessWindowModeToggleController;
	[SerializeField]
	private UIPopupList m_languagePopup;
	[SerializeField]
	private ToggleController m_languagePopupToggleController;
	[SerializeField]
	private UIInput m_launchArgumentInput;

	/// <summary>
	/// Background images shown in turn by CycleBackground.
	/// </summary>
	[SerializeField]
	private Texture[] m_backgrounds;
	private const int kBackgroundChangeIntervalSeconds = 60;
	private int m_currentBackgroundIndex = 1;

	/// <summary>
	/// Minutes between automatic update checks while StartSeeding is looping.
	/// </summary>
	private const int kNumMinutesPerAutoUpdateCheck = 10;

	/// <summary>
	/// Divisor for bytes to KB and KB to MB in the speed and upload labels.
	/// </summary>
	private const int kByteConversionFactor = 1024;
	/// <summary>
	/// Minimum milliseconds between speed samples in webClient_DownloadProgressChanged.
	/// </summary>
	private const int kNetworkStatsUpdateDelay = 800;
	/// <summary>
	/// Free space must be at least this many times the patch size, e.g. 4 × 500 MB = 2000 MB.
	/// </summary>
	private const int kDownloadSpaceMultiplicationFactor = 4;
	private const float kProgressCompleteValue = 1f;
	private const int kDefaultTargetFramerate = 30;
	/// <summary>
	/// Upper bound on launcher self-update attempts in Start's retry loop.
	/// </summary>
	private const int kNumSelfPatchingRetries = 4;

	/// <summary>
	/// Progress bar split: the download fills 0 to 0.6 and unzipping the next 0.25, up to 0.85.
	/// </summary>
	private const float kDownloadMaxProgress = .6f;
	private const float kUnzipMaxProgressPercent = .25f;

	/// <summary>
	/// Built in Awake from the same preferences object the options dialog edits.
	/// </summary>
	private MonoTorrentManager m_monoTorrentManager;

	private static ushort sys_umask(ushort mode)
	{
		return 18;
	}
	/// <summary>
	/// On Mac and Linux, moves the working directory to the folder containing the launcher: the
	/// parent of Application.dataPath, or two levels up on Mac to leave .app/Contents. The settings
	/// path, temp folders and shared directory resolve against it, so Awake calls this before
	/// computing them. A missing folder is ignored, and Windows is left unchanged.
	/// </summary>
	private void EnsureWDIsWherePatcherIs()
	{
		if (!IsWindows())
		{
			try
			{
				Debug.Log("Switching WD to: " + Application.dataPath + (IsMac() ? "/../../" : "/../"));
				Directory.SetCurrentDirectory(Application.dataPath + (IsMac() ? "/../../" : "/../"));
			}
			catch (DirectoryNotFoundException)
			{
			}
		}
	}

	/// <summary>
	/// The order matters: the working directory is fixed before any path is built, and
	/// InitializeOptionsValues must run before MonoTorrentManager is constructed, since it creates
	/// the preferences object passed in.
	/// </summary>
	private void Awake()
	{
		CustomTypes.Register();
		m_networkLogging = new GameObject("NetworkLogging").AddComponent<NetworkLogging>();
		GameLoggingManager.NetworkLogging = m_networkLogging;
		EnsureWDIsWherePatcherIs();
		Screen.SetResolution(kPatcherResolutionWidth, kPatcherResolutionHeight, false);
		Application.targetFrameRate = kDefaultTargetFramerate;

		// Random starting image; the first CycleBackground call (delay 0) advances it by one more
		// straight away.
		m_currentBackgroundIndex = UnityEngine.Random.Range(0, m_backgrounds.Length);
		InvokeRepeating("CycleBackground", 0f, kBackgroundChangeIntervalSeconds);

		m_optionsDialog.Hide();
		m_patchingToggleController.Toggle(true);

		m_languagePopup.Clear();
		m_languagePopupToggleController.Toggle(true);
		m_languagePopup.AddItem(LanguageExt.GetDisplayName(Language.English), Language.English);
		m_languagePopup.AddItem(LanguageExt.GetDisplayName(Language.French), Language.French);
		m_languagePopup.AddItem(LanguageExt.GetDisplayName(Language.German), Language.German);
		m_languagePopup.AddItem(LanguageExt.GetDisplayName(Language.Italian), Language.Italian);
		m_languagePopup.AddItem(LanguageExt.GetDisplayName(Language.Portuguese), Language.Portuguese);
		m_languagePopup.AddItem(LanguageExt.GetDisplayName(Language.Spanish), Language.Spanish);
		m_languagePopup.AddItem(LanguageExt.GetDisplayName(Language.Russian), Language.Russian);

		string[] args = Environment.GetCommandLineArgs();
		// The Test language is offered only when the launcher is started with this flag.
		if (args.Any(s => s == "--opt-allow-test-lang"))
		{
			m_languagePopup.AddItem(LanguageExt.GetDisplayName(Language.Test), Language.Test);
		}

		// Preselects the popup entry matching the language already active in LanguageManager.
		LocStringExt.SetValue(m_languagePopup, LanguageExt.GetDisplayName(LanguageManager.Instance.Language));

		// Editor builds read the settings from the built patcher folders; an unknown platform only
		// logs an error, leaving the path null.
		switch (Application.platform)
		{
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.LinuxPlayer:
				m_settingsFilePath = kPatcherDataFolder + kPatcherSettingsFile;
				break;
			case RuntimePlatform.WindowsEditor:
				m_settingsFilePath = "Builds/Patchers/StandaloneWindowsPatcher/" + kPatcherDataFolder + kPatcherSettingsFile;
				break;
			case RuntimePlatform.OSXPlayer:
				m_settingsFilePath = kPatcherDataFolderOSX + kPatcherSettingsFile;
				break;
			case RuntimePlatform.OSXEditor:
				m_settingsFilePath = "Builds/Patchers/StandaloneOSXIntelPatcher/" + kPatcherDataFolderOSX + kPatcherSettingsFile;
				break;
			default:
				Debug.LogError("INVALID PLATFORM: " + Application.platform);
				break;
		}

		// The game lives under the shared directory; on Mac this is inside the launcher's app
		// bundle.
		m_gameDataPath = Path.Combine(GetParentDirOfGame(), IsMac() ? kGameDataDirectoryOSX : kGameDataDirectory);
		m_gameVersionFilePath = m_gameDataPath + kGameVersionFile;

		InitializeOptionsValues();

		// The torrent manager keeps this preferences instance, so later option changes reach it.
		m_monoTorrentManager = new MonoTorrentManager(m_patchClientPreferences);

		string mochiID = "";
		if (!string.IsNullOrEmpty(mochiID))
		{
			IntPtr window = FindWindow(null, "Shroud of the Avatar - Launcher");
			if (window != IntPtr.Zero)
			{
				SetWindowText(window, mochiID + "Shroud of the Avatar - Launcher");
			}
		}

		// Initialize Button Hooks
		EventDelegate.Add(m_patchNotesButton.onClick, OnPatchNotesButtonClicked);
		EventDelegate.Add(m_instructionsButton.onClick, OnInstructionsButtonClicked);
		EventDelegate.Add(m_upgradeAndAddonButton.onClick, OnUpgradeAndAddonButtonClicked);
		EventDelegate.Add(m_launchGameButton.onClick, OnLaunchGameButtonClicked);
		EventDelegate.Add(m_seedingButton.onClick, OnSeedingButtonClicked);
		EventDelegate.Add(m_retryButton.onClick, OnRetryButtonClicked);
		EventDelegate.Add(m_forceLaunchButton.onClick, OnForceLaunchButtonClicked);
		EventDelegate.Add(m_ignoreErrorButton.onClick, OnIgnoreErrorButtonClicked);

		EventDelegate.Add(m_optionsButton.onClick, OnOptionsButtonClicked);
		EventDelegate.Add(m_optionsCloseButton.onClick, OnOptionsCloseButtonClicked);
		// Checkbox and input handlers write into the preferences only when the value actually
		// differs.
		EventDelegate.Add(m_enableP2PCheckbox.onChange, OnEnablePVPChackboxChanged);
		EventDelegate.Add(m_maxUploadInput.onChange, OnMaxUploadInputChanged);
		EventDelegate.Add(m_p2pListenPortInput.onChange, OnP2PListenPortInputChanged);
		EventDelegate.Add(m_languagePopup.onChange, OnLanguagePopupChanged);
		EventDelegate.Add(m_launchArgumentInput.onChange, OnLaunchArgumentsChanged);

		Debug.Log("PatchClient Awake, version: " + GameVersion.Build + " settingsfile: " + m_settingsFilePath + " gameVersionfile: " + m_gameVersionFilePath);
	}

	/// <summary>
	/// Compares before assigning, so the preference setter runs only on a real change.
	/// </summary>
	private void OnLaunchArgumentsChanged()
	{
		if (m_patchClientPreferences.LaunchArguments != m_launchArgumentInput.value)
		{
			m_patchClientPreferences.LaunchArguments = m_launchArgumentInput.value;
		}
	}

	/// <summary>
	/// The popup's data is the Language value stored by AddItem in Awake, cast back here.
	/// </summary>
	private void OnLanguagePopupChanged()
	{
		LanguageManager.Instance.SetLanguage((Language)m_languagePopup.data);
	}

	private void OnEnablePVPChackboxChanged()
	{
		if (m_patchClientPreferences.UseBitTorrent != m_enableP2PCheckbox.value)
		{
			m_patchClientPreferences.UseBitTorrent = m_enableP2PCheckbox.value;
		}
	}

	/// <summary>
	/// Text that does not parse, such as "12a", is ignored and the preference keeps its previous
	/// value; parsed numbers are not range-checked.
	/// </summary>
	private void OnMaxUploadInputChanged()
	{
		int maxUpload = m_patchClientPreferences.MaxUploadSpeed;
		if (int.TryParse(m_maxUploadInput.value, out maxUpload))
		{
			if (m_patchClientPreferences.MaxUploadSpeed != maxUpload)
			{
				m_patchClientPreferences.MaxUploadSpeed = maxUpload;
			}
		}
	}

	/// <summary>
	/// Same rule as the upload input: unparsable text leaves the stored port unchanged.
	/// </summary>
	private void OnP2PListenPortInputChanged()
	{
		int listenPort = m_patchClientPreferences.P2PListenPort;
		if (int.TryParse(m_p2pListenPortInput.value, out listenPort))
		{
			if (m_patchClientPreferences.P2PListenPort != listenPort)
			{
				m_patchClientPreferences.P2PListenPort = listenPort;
			}
		}
	}

	/// <summary>
	/// Wraps to the first image, e.g. with 3 images index 2 advances to 0.
	/// </summary>
	private void CycleBackground()
	{
		m_currentBackgroundIndex++;
		if (m_currentBackgroundIndex >= m_backgrounds.Length)
		{
			m_currentBackgroundIndex = 0;
		}

		m_backgroundTexture.mainTexture = m_backgrounds[m_currentBackgroundIndex];
	}

	/// <summary>
	/// Waits up to timeout seconds, checking once per second; Process.GetProcessById throws
	/// ArgumentException once no process has that id, which ends the wait early. A timeout of 5
	/// therefore waits at most 5 seconds. A null process throws on the first pass.
	/// </summary>
	IEnumerator WaitAsyncForProcessExit(Process proc, int timeout)
	{
		for (int i = 0; i < timeout; ++i)
		{
			if (proc == null)
				throw new ArgumentNullException("proc");

			try
			{
				Process.GetProcessById(proc.Id);
			}
			catch (ArgumentException)
			{
				break;
			}

			Debug.Log("Process with PID " + proc.Id.ToString() + " still running, waiting for one second (" + i.ToString() + "/" + timeout + ")");
			yield return new WaitForSeconds(1);
		}
	}

	/**
	 * Try matching a running process's executable name with a given name in a (hopefully) cross-platform way :)
	 */
	bool ProcessMatchesExecutableName(Process proc, string executableName)
	{
		// On Windows the process's main module file name, without extension, must equal the name
		// exactly; any access failure counts as no match.
		if (IsWindows())
		{
			try
			{
				string myFileName = Path.GetFileNameWithoutExtension(proc.MainModule.FileName);
				if (myFileName == executableName)
				{
					return true;
				}
			}
			catch
			{
				return false;
			}
		}
		else
		{
			// Elsewhere it runs a shell pipeline listing that PID with ps and filtering its line
			// with a fixed-string grep, and reads all output before waiting for the shell to exit.
			Process ps = new Process();
			ps.StartInfo.FileName = "/bin/sh";
			ps.StartInfo.Arguments = "-c \"ps wwp " + proc
				.Id.ToString() + " | grep -F '" + executableName + "'\"";
			ps.StartInfo.UseShellExecute = false;
			ps.StartInfo.RedirectStandardOutput = true;
			ps.Start();

			string output = ps.StandardOutput.ReadToEnd();
			ps.WaitForExit();

			Debug.Log("# Check running process:\n" +
					"$ " + ps.StartInfo.FileName + " " + ps.StartInfo.Arguments + "\n" + output);

			// Any output means the process's listing contains the name; empty output means no
			// match.
			return output.Length > 0;
		}

		return false;
	}
	/// <summary>
	/// Returns another launcher only when the launcher PID file exists, names a PID other than
	/// ours, that process exists, and its executable matches the launcher name. Any failure along
	/// the way, including GetProcessById throwing for a dead PID, yields null.
	/// </summary>
	Process GetProcessOfOtherRunningPatcher()
	{
		/*
		*  We can't reliably detect another clients running by executable name, since we don't know
		*   what directory the clients live in and someone could potentially rename the client, etc.
		*	
		*	Use pid-file creation \ existence as a signaling method of what we are currently doing.
		*/
		string pidFilePath = GetProcessIdFilePath("SotALauncher");
		Debug.Log("Checking SotALauncher-PID file: " + pidFilePath);
		if (File.Exists(pidFilePath))
		{
			try
			{
				string pidFileContents = File.ReadAllText(pidFilePath);
				int pid = 0;
				Debug.Log("Checking SotALauncher-PID file contents: " + pidFileContents);
				try
				{
					// On a parse failure pid stays 0.
					pid = int.Parse(pidFileContents.Trim());
				}
				catch (Exception e)
				{
					Debug.LogWarning("PID-file parsing error: " + e);
					// if pid does not contain valid pid we don't need to care - can be removed just like the process.
				}

				// A PID file naming this very process is not treated as a second launcher.
				if (pid != Process.GetCurrentProcess().Id)
				{
					Process existingPatcher = Process.GetProcessById(pid);
					if (existingPatcher != null)
					{
						Debug.Log("Found Process for SotALauncher-PID " + pid + ": procname=\"" + existingPatcher.ProcessName + "\"");
						if (ProcessMatchesExecutableName(existingPatcher, kPatcherName))
						{
							return existingPatcher;
						}
					}
				}
			}
			catch
			{
			}
		}

		return null;
	}


	/// <summary>
	/// Two signals mark the game as running, and either one is enough: a game PID file pointing at
	/// a live process whose executable matches the game name, or a process file in the shared
	/// directory written within the last 24 seconds. With setErrorIfRunning it also shows a
	/// non-ignorable error that disallows force launch.
	/// </summary>
	private void CheckForRunningGameInstances(bool setErrorIfRunning)
	{
		// Reset on every call, so the flag only reflects this check.
		m_isGameInstanceRunning = false;

		//check pid file
		string pidFilePath = GetProcessIdFilePath();
		Debug.Log("Checking SotA-PID file: " + pidFilePath);
		if (File.Exists(pidFilePath))
		{
			try
			{
				string pidFileContents = File.ReadAllText(pidFilePath);
				int pid = 0;

				Debug.Log("Checking SotA-PID file contents: " + pidFileContents);
				try
				{
					pid = int.Parse(pidFileContents.Trim());
				}
				catch (Exception e)
				{
					Debug.LogWarning("PID-file parsing error: " + e);
					// if pid does not contain valid pid we don't need to care - can be removed just like the process.
				}


				// GetProcessById throws ArgumentException for a PID that is not running; the outer
				// catch swallows it, leaving the flag false.
				Process proc = Process.GetProcessById(pid);
				if (proc != null)
				{
					try
					{
						Debug.Log("Game might be running. PID points to: " + proc.MainModule.FileName);
						// A live PID counts only when its executable matches the game name.
						if (ProcessMatchesExecutableName(proc, kGameName))
						{
							if (setErrorIfRunning)
							{
								SetError(new LocString(new LocId("dc60d81a"), "A game instance is currently running. Please close it and try again."), false, false);
							}
							m_isGameInstanceRunning = true;
						}
					}
					catch (InvalidOperationException)
					{
						// Mac only and only when game was actually closed prematurely
						if (!proc.HasExited)
						{
							Debug.Log("CheckForRunningGameInstances proc.HasExited = false");
							if (setErrorIfRunning)
							{
								SetError(new LocString(new LocId("1148c538"), "A game instance is currently running. Please close it and try again."), false, false);
							}
							m_isGameInstanceRunning = true;
						}
					}

				}

			}
			catch
			{
			}

		}

		// check the other pidFile type, which just shows as existing when the game is running.
		if (!m_isGameInstanceRunning)
		{
			// Second signal, checked only when the PID file did not already show a running game.
			string processFile = Path.Combine(GetSharedFileDirectory(), "SotAProcess.txt");

			Debug.LogFormat("Checking for SotAProcess at path={0}", processFile);

			if (File.Exists(processFile))
			{
				DateTime lastWriteTimeUtc = File.GetLastWriteTimeUtc(processFile);
				// Fresh means written within 24 seconds: a file last written 10 seconds ago marks
				// the game running, one written 30 seconds ago is treated as stale.
				if (DateTime.UtcNow - lastWriteTimeUtc < TimeSpan.FromSeconds(24))
				{
					Debug.LogFormat("Active SotAProcess file found, game is running.");
					if (setErrorIfRunning)
					{
						SetError(new LocString(new LocId("08e4e03b"), "A game instance is currently running. Please close it and try again."), false, false);
					}
					m_isGameInstanceRunning = true;
				}
			}
		}
	}

	// Show a confirmation dialog when closing PatchClient, unless we are starting the game or just restarting due to autoupdate
	void OnApplicationQuit()
	{
		// Logs the state the launcher quit in, except when quitting to start the game.
		if (m_currentPatchStatus != PatchStatus.startinggame)
		{
			PortDebug.Log("ApplicationQuit:" + m_currentPatchStatus.ToString());
		}
		// Ends any seeding loop.
		m_inSeedingMode = false;
		if (m_showWarningOnExit)
		{
			// Only unzipping or applying triggers the prompt. CancelQuit keeps the launcher open;
			// confirming calls ApplicationClosePatchClient, which clears m_showWarningOnExit so
			// the second quit passes. Cancelling shows the upgrade dialog again.
			if (m_currentPatchStatus == PatchStatus.unzipping || m_currentPatchStatus == PatchStatus.applying)
			{
				Action confirmQuit = () =>
				{
					ApplicationClosePatchClient();
				};
				Action cancelQuit = () =>
				{
					m_upgradeAndAddonDialog.Show();
				};
				m_upgradeAndAddonDialog.Hide();
				m_exitWhilePatchingConfirmationDialog.Show(confirmQuit, cancelQuit);
				Application.CancelQuit();
				return;
			}
		}

		// An external delta process is killed so it does not outlive the launcher.
		if (m_xDeltaRunning && m_xDeltaProcess != null)
		{
			m_xDeltaProcess.Kill();
			m_xDeltaRunning = false;
		}
	}

	/// <summary>
	/// Unity runs this coroutine once on startup; ReStart_Helper and UpdateCheckRestart start
	/// further copies, which wait on m_startRoutineRunning until the previous one ends. The
	/// running-game check comes before that wait, so a restart while the game runs stops at once.
	/// </summary>
	IEnumerator Start()
	{
		PatchClientUtils.GetFreeDiskSpace(GetDownloadsDirectory());

		m_headlineText = new LocString(new LocId("e8d1e937"), "Patching");

		//check if game is running?
		CheckForRunningGameInstances(m_startGameAtEndOfStartRoutine);
		if (m_isGameInstanceRunning)
		{
			yield break;
		}

		// Ensure that Start() doesn't get called multiple times in parallel
		while (m_startRoutineRunning)
		{
			yield return new WaitForEndOfFrame();
		}
		// Cleared in the finally block, so every exit path, including each yield break below,
		// releases it.
		m_startRoutineRunning = true;

		try
		{
			// The early exit here resets the guard itself as well as through finally.
			Process alreadyRunning = GetProcessOfOtherRunningPatcher();
			if (alreadyRunning != null)
			{
				SetError(new LocString(new LocId("a13f53c"), "A copy of the Shroud of the Avatar launcher is already running."), false, false);
				m_startRoutineRunning = false;
				yield break;
			}

			// Hides the error dialog from a previous pass and shows the normal panels.
			InitializePanels();

			Debug.Log("Connecting over p2p?" + m_patchClientPreferences.UseBitTorrent + " maxup: " + m_patchClientPreferences.MaxUploadSpeed + " patchFilePort: " + m_patchClientPreferences.P2PListenPort);

			bool downloadComplete = false;
			bool offLine = false;
			bool selfUpdating = false;

			// Leftover markers from an interrupted apply are deleted now; the flag only skips one
			// cleanup of old downloads at the end.
			bool patchStartedFilesFound = CheckForAndDeletePatchStartFiles();

			m_backgroundTexture.mainTexture = m_backgrounds[UnityEngine.Random.Range(0, m_backgrounds.Length)];
			// Each pass re-reads the settings and game version file and asks the server again. A
			// pass that applies a game patch leaves downloadComplete false, so patches are applied
			// one per pass until the reported latest version is reached; failures leave by break.
			while (!downloadComplete)
			{
				m_downloadProgressPercent = 0f;
				CurrentProgressPercent = 0f;

				// ReadSettings has already shown the error when it returns null.
				Dictionary<string, string> settingsDict = ReadSettings();
				if (settingsDict == null)
				{
					break;
				}

				// For launcher targets the last-start time is set to now, which makes
				// GameRunningOrStartedRecently block launches for the next 15 seconds.
				if (BuildTargetIsPatcher(settingsDict))
				{
					m_timeGameLastStarted = DateTime.Now;
				}

				// The headline gets the current version appended; the Test language wraps it as
				// "[version -> ]".
				if (LanguageManager.Instance.Language == Language.Test)
				{
					m_headlineText = m_headlineText.Concat(new NotLocalizedString(" [" + settingsDict["thisVersion"] + " -> ]"));
				}
				else
				{
					m_headlineText = m_headlineText.Concat(new NotLocalizedString(settingsDict["thisVersion"]));
				}

				// GetLatestVersion adds latestVersion, patchVersion, downloadlink and disabledLink
				// to the settings, or sets the status to failed.
				yield return StartCoroutine(GetLatestVersion(settingsDict));

				/* getting latest version info can take a while, let's do the check in case we want to leave */
				CheckForRunningGameInstances(m_startGameAtEndOfStartRoutine);
				if (m_isGameInstanceRunning)
				{
					yield break;
				}

				if (patchStartedFilesFound)
				{
					Debug.LogWarning("!!!! PATCH START FILES WERE FOUND AT STARTUP !!!");
					Debug.LogWarning("!!!! There seems to be something wrong with the files!");
				}

				// The connectivity test result is only logged.
				yield return StartCoroutine(NetworkUtils.TestInternetConnectivity((testsSuccessful) =>
				{
					m_networkLogging.LogEvent(NetworkUtils.GetLogString(testsSuccessful), LogType.Log);
				}));

				// Offline fallback: thisVersion is cleared to null, which Convert.ToInt16 reads as
				// 0, so the offline lookup searches patches from version 0. The status is reset to
				// getlatestversioninfo so later failure checks do not see the earlier error, and
				// selfUpdating makes the game-target branch only check the local file and leave
				// the loop.
				if (m_currentPatchStatus == PatchStatus.failed)
				{
					SetError(new LocString(new LocId("7a488f1e"), "Couldn't connect to the patch server."), false, false);
					offLine = true;
					settingsDict["thisVersion"] = null;

					//try loading offline data. we'll still need to start one of those anyway.
					yield return StartCoroutine(GetLatestVersionOffline(settingsDict));
					if (m_currentPatchStatus == PatchStatus.failed)
						break;
					
					m_currentPatchStatus = PatchStatus.getlatestversioninfo;
					selfUpdating = true;
				}
				
				// A missing patchVersion or the "-1" answer wipes the game data and executables,
				// so the next run downloads everything again.
				if (!ValidPatchPath(settingsDict))
				{
					DeleteGame();
					SetError(new LocString(new LocId("69b26b78"), "No patch available for your system. The download directory has been cleared, please run the launcher again to download the latest game files."));
					break;
				}

				// Launcher-target settings: the downloaded file is a launcher build rather than a
				// game patch.
				if (BuildTargetIsPatcher(settingsDict))
				{
					// Delete the old launcher pid file
					UtilsPatcher.DeleteFile(GetProcessIdFilePath("SotALauncher"));

					// Captured before the download, which rewrites downloadlink but not
					// patchVersion.
					string patchVersion = settingsDict["patchVersion"];

					yield return StartCoroutine(DownloadPatchFile(settingsDict, offLine, true));

					// Dumps the settings to the log in sorted key order.
					Dictionary<string, string>.KeyCollection keys = settingsDict.Keys;
					string[] sortedKeys = new string[keys.Count];
					keys.CopyTo(sortedKeys, 0);
					Array.Sort(sortedKeys);

					foreach (string key in sortedKeys)
					{
						PortDebug.Log("    SettingsDict[" + key + "] = " + settingsDict[key]);
					}

					// The running launcher build is older than the reported latest version, so the
					// new build replaces the launcher folder.
					if (PatchClientNeedsToUpdate(settingsDict))
					{
						yield return StartCoroutine(InstallPatchClient(settingsDict));

						string tmpRoot = PatchClientTMPFolder();
						string launcherRootFolder = GetCurrentDirectory() + "/";
						string patchTMPDir = tmpRoot + "/" + patchVersion + "/";

						// The whole launcher root (the working directory) is cleared first; the
						// new build is moved in afterwards.
						DeleteDirectory(launcherRootFolder);

						// Each top-level entry of the version-named folder in temp is moved into
						// the launcher root under the same relative name. Directories get a
						// trailing '/' so EnsureFolders creates the full destination, e.g.
						// <temp>/Data becomes the fragment "Data/" and moves to <root>/Data/.
						string[] entries = Directory.GetFileSystemEntries(patchTMPDir, "*");
						for (int i = 0; i < entries.Length; i++)
						{
							entries[i] = entries[i].Replace('\\', '/');
							if (Directory.Exists(entries[i]) && !entries[i].EndsWith("/"))
							{
								entries[i] += '/';
							}
							string pathFragment = entries[i].Substring(patchTMPDir.Length);
							string src = Path.Combine(patchTMPDir, pathFragment);
							string dest = Path.Combine(launcherRootFolder, pathFragment);

							EnsureFolders(dest.TrimEnd('/'));

							Directory.Move(src, dest);
						}

						// The framework link inside the new app bundle is recreated after the
						// move.
						if (IsMac())
						{
							SymlinkChromium();
						}

						// Exactly one file starting with the launcher name must exist in the root;
						// StartMainPatchClient then starts it and quits this launcher.
						string[] patcherPaths = Directory.GetFiles(launcherRootFolder, kPatcherName + "*", SearchOption.TopDirectoryOnly);
						if (patcherPaths.Length == 1)
						{
							// Start newer patcher with hack temp patch folder as argument
							StartMainPatchClient(launcherRootFolder);
						}
						else
						{
							SetError(FormattedLocString.Format(new LocString(new LocId("56958f9b"), "Error during launcher update - can't find new launcher at: {0}", "{0} = file path"), PatchClientTMPFolder()));
						}
					}
					else
					{
						// The launcher is current: the downloaded build is installed as a patch
						// only when the versions differ.
						if (settingsDict["thisVersion"] != settingsDict["patchVersion"])
						{
							yield return StartCoroutine(InstallPatch(settingsDict));
						}

						// Marked complete and saved before the self-update retries, so the new
						// thisVersion survives if one of them restarts the launcher.
						downloadComplete = true;
						WriteNewSettingsFile(settingsDict);

						m_patchDownloadStartTime = DateTime.Now;

						int selfPatchRetries = 0;
						// At most kNumSelfPatchingRetries attempts, each re-downloading and
						// restarting from temp while the build still trails latestVersion.
						while (PatchClientNeedsToUpdate(settingsDict) && selfPatchRetries < kNumSelfPatchingRetries)
						{
							selfUpdating = true;
							patchVersion = settingsDict["patchVersion"];

							string searchPath = PatchTMPFolder();

							Directory.CreateDirectory(searchPath);

							// Takes the first Standalone*Patcher folder under the patch temp
							// folder; the indexing requires at least one to exist.
							searchPath += new DirectoryInfo(searchPath).GetDirectories("Standalone*Patcher")[0].ToString();

							// Clears game data, executables and the launcher temp folder before
							// the re-download.
							DeleteGame();

							yield return StartCoroutine(DownloadPatchFile(settingsDict, offLine, true));

							if (m_currentPatchStatus == PatchStatus.failed)
								break;

							// When the download did not change patchVersion, the launcher already
							// in patch temp is started with the auto-update flags, and this
							// coroutine ends.
							if (patchVersion == settingsDict["patchVersion"])
							{
								PortDebug.Log("starting launcher for self updating...");
								StartMainPatchClient(searchPath, false, " -autoPatchClient -no-restart");
								yield break;
							}
							patchVersion = settingsDict["patchVersion"];

							yield return StartCoroutine(InstallPatchClient(settingsDict));

							if (IsMac())
							{
								SymlinkChromium();
							}
							StartMainPatchClient(PatchClientTMPFolder());
							selfPatchRetries++;
						}

						if (m_currentPatchStatus == PatchStatus.failed)
							break;

						// Leaves self-update mode and resets the labels and progress for the final
						// phase.
						selfUpdating = false;

						// Reset GUI
						m_headlineText = null;
						m_statusText = null;
						m_currentPatchStatus = PatchStatus.downloading;
						m_downloadProgressPercent = 0f;
						CurrentProgressPercent = 0f;
						try
						{
							// This will fail if running in editor due to the chmod code check.
							if (!IsWindows())
							{
								// Restores the execute bit on the game executable; failures are
								// swallowed.
								Process.Start("chmod", "ugo+x \"" + GetExecutable() + "\"");
							}
						}
						catch { }

						if (patchStartedFilesFound)
						{
							// Tried patching without seeding (due to potential patch start file issues) - now let's try again with seeding
							patchStartedFilesFound = false;
						}
						else if (m_monoTorrentManager.Enabled)
						{
							// Old downloads are trimmed only when torrents are in use, since only
							// that path stores them.
							CleanupDownloadedPatches();
						}


						// The final phase is the game when a launch was requested, otherwise
						// seeding; StartGame itself may end in seeding.
						if (m_startGameAtEndOfStartRoutine)
						{
							yield return StartCoroutine(StartGame());
						}
						else
						{
							yield return StartCoroutine(StartSeeding());
						}
					}
				}
				else
				{
					// Game-target settings.
					if (selfUpdating)
					{
						// Offline mode: DownloadPatchFile only checks that the local patch file
						// exists, then the loop ends without installing.
						yield return StartCoroutine(DownloadPatchFile(settingsDict, offLine, false));
						break;
					}
					else if (NeedsToUpdate(settingsDict))
					{
						yield return StartCoroutine(DownloadPatchFile(settingsDict, offLine, false));
						if (m_currentPatchStatus == PatchClientGUI.PatchStatus.failed)
						{
							break;
						}
						yield return StartCoroutine(InstallPatch(settingsDict));
						if (m_currentPatchStatus == PatchStatus.failed)
							break;
					}
					else
					{
						// Already at the latest version: settings are logged, saved, and the final
						// phase starts.
						downloadComplete = true;

						Dictionary<string, string>.KeyCollection keys = settingsDict.Keys;
						string[] sortedKeys = new string[keys.Count];
						keys.CopyTo(sortedKeys, 0);
						Array.Sort(sortedKeys);

						foreach (string key in sortedKeys)
						{
							PortDebug.Log("    SettingsDict[" + key + "] = " + settingsDict[key]);
						}

						WriteNewSettingsFile(settingsDict);

						if (patchStartedFilesFound)
						{
							// Tried patching without seeding (due to potential patch start file issues) - now let's try again with seeding
							patchStartedFilesFound = false;
						}
						else if (m_monoTorrentManager.Enabled)
						{
							CleanupDownloadedPatches();
						}

						if (m_startGameAtEndOfStartRoutine)
						{
							yield return StartCoroutine(StartGame());
						}
						else
						{
							yield return StartCoroutine(StartSeeding());
						}
					}
				}
			}
		}
		finally
		{
			m_startRoutineRunning = false;
		}
	}

	/// <summary>
	/// Partner builds open the partner's shop page; all others open the default upgrade page.
	/// </summary>
	private void OnUpgradeAndAddonButtonClicked()
	{
		Debug.Log("PatchClient Upgrade and Addons button clicked");
		if (LanguageManager.Instance.ExternalPartner == ShroudDatabase.ExternalPartner.BlackSun)
		{
			Application.OpenURL(kUpgradeAddonsURLBlackSun);
		}
		else
		{
			Application.OpenURL(kUpgradeAddonsURL);
		}
	}


	/// <summary>
	/// Restores the normal layout: error and quit dialogs hidden, info and upgrade dialogs shown.
	/// </summary>
	private void InitializePanels()
	{
		m_errorDialog.Hide();
		m_exitWhilePatchingConfirmationDialog.Hide();
		m_upgradeAndAddonDialog.Show();
		m_patchInfoDialog.Show();
	}

	/// <summary>
	/// Removes the game data folder and executables so the next run downloads everything again.
	/// Windows also removes the companion DLLs; Mac removes the game app bundle and the *.start
	/// files beside it; Linux removes both architecture variants. The launcher temp folder is
	/// always removed last.
	/// </summary>
	private void DeleteGame()
	{
		Debug.Log("Cleaning out game data at: " + m_gameDataPath);
		if (Directory.Exists(m_gameDataPath))
		{
			DeleteDirectory(m_gameDataPath);
		}

		string exe = GetExecutable();

		if (IsWindows())
		{
			string steamDll = GetCurrentDirectory() + kWin32SteamDLLString;
			string steamDll64 = GetCurrentDirectory() + kWin64SteamDLLString;

			if (File.Exists(exe))
			{
				Debug.Log("Cleaning out game executable at: " + exe);
				UtilsPatcher.DeleteFile(exe);
			}
			if (File.Exists(steamDll))
			{
				UtilsPatcher.DeleteFile(steamDll);
			}
			if (File.Exists(steamDll64))
			{
				UtilsPatcher.DeleteFile(steamDll64);
			}
			string unityPlayerDll = GetCurrentDirectory() + kWinUnityPlayerDLLString;
			if (File.Exists(unityPlayerDll))
			{
				UtilsPatcher.DeleteFile(unityPlayerDll);
			}
		}
		else if (IsMac())
		{
			exe = exe.Replace(".app/Contents/Data/", ".app");
			if (exe != string.Empty)
			{
				Debug.Log("Cleaning out game executable at: " + exe);
				if (Directory.Exists(exe))
				{
					DeleteDirectory(exe);
				}

				DirectoryInfo dir = new DirectoryInfo(exe.Replace(kGameName + ".app", string.Empty));
				FileInfo[] files = dir.GetFiles("*.start");

				foreach (FileInfo f in files)
				{
					UtilsPatcher.DeleteFile(f.FullName);
				}
			}
		}
		else if (IsLinux())
		{
			Debug.Log("Cleaning out game executable at: " + Path.ChangeExtension(exe, ".*"));
			// ChangeExtension swaps only the last extension, e.g. "Game.x86_64" becomes "Game.x86"
			// and then "Game.x86_64" again, so both variants are tried.
			exe = Path.ChangeExtension(exe, ".x86");
			if (File.Exists(exe))
			{
				UtilsPatcher.DeleteFile(exe);
			}
			exe = Path.ChangeExtension(exe, ".x86_64");
			if (File.Exists(exe))
			{
				UtilsPatcher.DeleteFile(exe);
			}
		}

		DeleteDirectory(PatchClientTMPFolder());
	}

	/// <summary>
	/// False when patchVersion is missing or equals "-1"; any other text passes, including the "0"
	/// the offline lookup writes when no local patch was found.
	/// </summary>
	private bool ValidPatchPath(Dictionary<string, string> settingsDict)
	{
		// Load new settings file
		string patchVersion = string.Empty;
		if (settingsDict.ContainsKey("patchVersion"))
		{
			patchVersion = settingsDict["patchVersion"];
			if (patchVersion.Equals(kNoPatchAvailableResponse))
			{
				return false;
			}
		}
		else
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Looks in the settings file's folder for exactly one xdelta3 entry (on Linux the *64 or *86
	/// variant chosen by pointer size); otherwise it falls back to the bare name in that folder.
	/// </summary>
	private string GetPatchBin()
	{
		string actualDirectory = GetCurrentDirectory() + "/" + m_settingsFilePath.Replace(kPatcherSettingsFile, string.Empty);
		string[] ExeFiles = Directory.GetFileSystemEntries(actualDirectory, "xdelta3" + (IsLinux() ? ((IntPtr.Size == 8) ? "*64" : "*86") : "*"));
		if (ExeFiles.Length == 1)
		{
			actualDirectory = ExeFiles[0];
		}
		else
		{
			actualDirectory += "xdelta3";
		}

		return actualDirectory;
	}

	/// <summary>
	/// Only the close-on-play and borderless settings are saved here; the other options are saved
	/// as soon as they change.
	/// </summary>
	private void CloseOptions()
	{
		m_optionsDialog.Hide();
		m_upgradeAndAddonDialog.Show();
		m_patchInfoDialog.Show();

		m_patchClientPreferences.CloseLauncherOnPlay = m_closeOnPlayCheckbox.value;
		m_patchClientPreferences.EnableBorderlessWindowMode = m_enableBorderlessWindowModeCheckbox.value;

		Debug.Log("Options Saved");
	}

	/// <summary>
	/// Creates the single preferences instance shared with the torrent manager and copies it into
	/// the controls. Off Windows, borderless mode is forced off and its control disabled, since
	/// only StartGame's Windows path uses it.
	/// </summary>
	private void InitializeOptionsValues()
	{
		m_patchClientPreferences = new PatchClientPreferences();

		m_closeOnPlayCheckbox.value = m_patchClientPreferences.CloseLauncherOnPlay;
		m_enableP2PCheckbox.value = m_patchClientPreferences.UseBitTorrent;
		m_p2pListenPortInput.value = m_patchClientPreferences.P2PListenPort.ToString();
		m_maxUploadInput.value = m_patchClientPreferences.MaxUploadSpeed.ToString();
		m_launchArgumentInput.value = m_patchClientPreferences.LaunchArguments;
		if (IsWindows())
		{
			m_enableBorderlessWindowModeCheckbox.value = m_patchClientPreferences.EnableBorderlessWindowMode;
		}
		else
		{
			m_patchClientPreferences.EnableBorderlessWindowMode = false;
			m_enableBorderlessWindowModeCheckbox.value = m_patchClientPreferences.EnableBorderlessWindowMode;
			m_enableBorderlessWindowModeCheckbox.enabled = false;
			m_borderlessWindowModeToggleController.Toggle(false);
		}
	}

	/// <summary>
	/// Opening twice has no effect; the info and upgrade dialogs are hidden while options show.
	/// </summary>
	private void OpenOptionsMenu()
	{
		if (!m_optionsDialog.Shown)
		{
			m_patchInfoDialog.Hide();
			m_upgradeAndAddonDialog.Hide();
			m_optionsDialog.Show();
			Debug.Log("Options opened");
		}
	}

	private void OnOptionsButtonClicked()
	{
		OpenOptionsMenu();
	}

	private void OnOptionsCloseButtonClicked()
	{
		CloseOptions();
	}

	/// <summary>
	/// The seeding button also opens the options dialog, where the P2P settings live.
	/// </summary>
	private void OnSeedingButtonClicked()
	{
		OpenOptionsMenu();
	}

	private void OnPatchNotesButtonClicked()
	{
		Debug.Log("Read patch notes clicked");
		Application.OpenURL(kPatchNotesURL);
	}
	private void OnInstructionsButtonClicked()
	{
		Application.OpenURL(kInstructionsURL);
	}

	/// <summary>
	/// NoIgnoreResponse releases a coroutine waiting on an ignorable error, which then fails;
	/// clearing seeding lets the previous Start finish, so the new one passes its guard. The launch
	/// flag is ORed, so an earlier launch request survives a plain retry.
	/// </summary>
	public void ReStart_Helper(bool toggleAutoLaunch)
	{

		m_errorIgnoreState = ErrorIgnoreState.NoIgnoreResponse;

		//stop seeding
		m_inSeedingMode = false;

		m_startGameAtEndOfStartRoutine = m_startGameAtEndOfStartRoutine || toggleAutoLaunch;

		StartCoroutine(Start());
	}

	private void ReStart()
	{
		ReStart_Helper(false);
	}

	/// <summary>
	/// Ignored when the game is running or was started in the last 15 seconds; otherwise patching
	/// restarts and ends in a launch.
	/// </summary>
	public void OnLaunchGameButtonClicked()
	{
		if (GameRunningOrStartedRecently())
		{
			return;
		}

		ReStart_Helper(true);
	}

	/// <summary>
	/// Called from the seeding loop for periodic update checks; it skips silently while the game
	/// runs and clears the launch flag, so an automatic check never starts the game.
	/// </summary>
	public void UpdateCheckRestart()
	{
		// safeStart: Makes sure we aren't trying to start a game by Update() while game is actually running (could've been started elsewhere)
		CheckForRunningGameInstances(false);

		if (m_isGameInstanceRunning) { return; }

		m_errorIgnoreState = ErrorIgnoreState.NoIgnoreResponse;

		//stop seeding
		m_inSeedingMode = false;
		m_startGameAtEndOfStartRoutine = false;

		StartCoroutine(Start());
	}

	/// <summary>
	/// Clears the exit warning first, so OnApplicationQuit lets the quit through.
	/// </summary>
	public void ApplicationClosePatchClient()
	{
		Debug.Log("Application initiated quit...");
		m_showWarningOnExit = false;

		Application.Quit();
	}

	private void OnRetryButtonClicked()
	{
		ReStart();
	}

	/// <summary>
	/// Starts the game straight away without patching, subject to the same running and 15-second
	/// checks.
	/// </summary>
	private void OnForceLaunchButtonClicked()
	{
		if (GameRunningOrStartedRecently())
		{
			return;
		}

		m_errorIgnoreState = ErrorIgnoreState.NoIgnoreResponse;
		StartCoroutine(StartGame());
	}

	/// <summary>
	/// Uses the error-showing check, so a running game also puts up the error dialog; e.g. a start
	/// 10 seconds ago returns true, one 20 seconds ago does not.
	/// </summary>
	private bool GameRunningOrStartedRecently()
	{
		// safeStart: Makes sure we aren't trying to start a game while game is actually running (could've been started elsewhere)
		CheckForRunningGameInstances(true);
		// if the game is running or the patch client has been within X seconds of starting a game, ignore the launch game command
		if (m_isGameInstanceRunning ||
			(DateTime.Now - m_timeGameLastStarted) < TimeSpan.FromSeconds(15))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// A coroutine waiting in DownloadPatchFile sees this and continues.
	/// </summary>
	private void OnIgnoreErrorButtonClicked()
	{
		m_errorIgnoreState = ErrorIgnoreState.YesIgnore;
	}

	/// <summary>
	/// Copies the shared status fields into the labels each frame. When failed it shows only the
	/// error message; otherwise it shows the step, e.g. downloading (3) reads "Step 3/6".
	/// </summary>
	private void Update()
	{
		m_patchInfoHeadline.SetText(m_headlineText);

		if (m_currentPatchStatus == PatchClientGUI.PatchStatus.failed)
		{
			m_patchInfoStatusLabel.SetText(m_errorMessage);
			m_patchInfoDownloadSpeedLabel.text = string.Empty;
			m_patchInfoStepLabel.text = string.Empty;
		}
		else
		{
			m_patchInfoStatusLabel.SetText(m_statusText);
			m_patchInfoDownloadSpeedLabel.SetText(m_statusTextLine2);
			m_patchInfoStepLabel.SetText(FormattedLocString.Format(new LocString(new LocId("0dbe754b"), "Step {0}/{1}"), ((int)m_currentPatchStatus).ToString(), ((int)(PatchStatus.failed - 1)).ToString()));
		}
	}

	/// <summary>
	/// Each line is split on '=', and only lines with exactly two parts are kept, so a value
	/// containing '=' is dropped; keys must be unique, since Dictionary.Add throws on a repeat. The
	/// game version file overrides thisVersion, and "0" is used when neither gives one. A missing
	/// file or failed check returns null after showing an error.
	/// </summary>
	private Dictionary<string, string> ReadSettings()
	{
		m_statusText = new LocString(new LocId("be3e1103"), "Reading settings...");

		Dictionary<string, string> settingsDict = new Dictionary<string, string>();

		// Read settings file
		if (File.Exists(m_settingsFilePath))
		{
			StreamReader settingsFile = new StreamReader(m_settingsFilePath);

			string line = settingsFile.ReadLine();
			while (line != null)
			{
				string[] keyValue = line.Split('=');
				if (keyValue.Length == 2)
				{
					settingsDict.Add(keyValue[0], keyValue[1]);
				}

				line = settingsFile.ReadLine();
			}
			settingsFile.Close();

			// Load in game's version file
			string gameVersion = GetGameVersion();
			if (gameVersion != null)
			{
				if (settingsDict.ContainsKey("thisVersion"))
				{
					settingsDict["thisVersion"] = gameVersion;
				}
				else
				{
					settingsDict.Add("thisVersion", gameVersion);
				}
			}
			else if (!settingsDict.ContainsKey("thisVersion"))
			{
				settingsDict.Add("thisVersion", "0");
			}
		}
		else
		{
			SetError(FormattedLocString.Format(new LocString(new LocId("ca0eafc1"), "Settings file not found: {0}", "{0} = file path"), Path.GetFullPath(m_settingsFilePath)));
			return null;
		}

		if (!CheckSettings(settingsDict))
		{
			return null;
		}

		return settingsDict;
	}

	/// <summary>
	/// Only universalPatchInfo, the version query address, is required; other keys are looked up
	/// later without checks.
	/// </summary>
	private bool CheckSettings(Dictionary<string, string> settingsDict)
	{
		m_statusText = new LocString(new LocId("d3497ee2"), "Checking settings...");

		if (!settingsDict.ContainsKey("universalPatchInfo"))
		{
			SetError(new LocString(new LocId("bf51f263"), "Error parsing setting file, 'universalPatchInfo' is missing."));
			return false;
		}

		return true;
	}

	/// <summary>
	/// Case-sensitive substring test; throws KeyNotFoundException when BuildTarget is missing.
	/// </summary>
	public bool BuildTargetIsPatcher(Dictionary<string, string> settingsDict)
	{
		return settingsDict["BuildTarget"].Contains(kPatcherBuildTargetAddition);
	}

	/// <summary>
	/// Posts the client version and build target to the version address; launcher targets always
	/// send "0". Request progress fills the bar up to 0.6, and a 503 in the error or STATUS header
	/// is reported as maintenance.
	/// </summary>
	private IEnumerator GetLatestVersion(Dictionary<string, string> settingsDict)
	{
		m_statusText = new LocString(new LocId("563ef7e6"), "Downloading latest version information...");

		m_currentPatchStatus = PatchStatus.getlatestversioninfo;

		WWWForm form = new WWWForm();
		string curVersion = "0";

		if (!BuildTargetIsPatcher(settingsDict) && settingsDict.ContainsKey("thisVersion"))
		{
			curVersion = settingsDict["thisVersion"];
		}

		form.AddField("clientsversion", "" + curVersion);

		form.AddField("buildTarget", "" + settingsDict["BuildTarget"]);

		WWW www = new WWW(settingsDict["universalPatchInfo"], form);

		// Yields once per frame until the request finishes.
		while (!www.isDone)
		{
			m_downloadProgressPercent = www.progress;
			CurrentProgressPercent = m_downloadProgressPercent * kDownloadMaxProgress;
			yield return string.Empty;
		}

		yield return www;

		if (www.error != null)
		{
			if (www.error.Contains("503") ||
				www.responseHeaders.ContainsKey("STATUS") && www.responseHeaders["STATUS"].Contains("503"))
			{
				SetError(new LocString(new LocId("e5ff2206"), "Patch server is undergoing maintenance.  Please try again later."));
			}
			else
			{
				SetError(new LocString(new LocId("7a488f1e"), "Couldn't connect to the patch server."));
			}
			Debug.LogError(www.error);
			yield break;
		}

		Debug.Log("GetLatestVersion=" + www.text);
		string response = www.text;
		// responses that don't start with '|' (e.g. HTML error pages) are rejected
		if (!response.StartsWith("|"))
		{
			SetError(new LocString(new LocId("c6a0ab15"), "Unable to connect to update server."));
			yield break;
		}
		// The leading '|' is dropped and the rest split, e.g. "|130|129|a|b" gives latestVersion
		// 130, patchVersion 129, downloadlink a and disabledLink b. The response must carry at
		// least four fields, and these keys must not already be present.
		string[] versionInfo = response.Substring(1).Split(new Char[] { '|' });
		settingsDict.Add("latestVersion", versionInfo[0]);
		settingsDict.Add("patchVersion", versionInfo[1]);
		settingsDict.Add("downloadlink", versionInfo[2]);
		settingsDict.Add("disabledLink", versionInfo[3]);
	}

	// Gets latest version without connecting to the server
	private IEnumerator GetLatestVersionOffline(Dictionary<string, string> settingsDict)
	{
		// Builds the same keys as GetLatestVersion from local files instead of the server, except
		// disabledLink.
		m_statusText = new LocString(new LocId("cdee51c2"), "Reading latest version information...");
		m_currentPatchStatus = PatchStatus.getlatestversioninfo;
		string curVersion = "0";
		string buildTarget = String.Empty;
		if (settingsDict.ContainsKey("thisVersion"))
		{
			curVersion = settingsDict["thisVersion"];
		}
		if (settingsDict.ContainsKey("BuildTarget"))
		{
			buildTarget = settingsDict["BuildTarget"];
		}

		// Relative to the working directory; only its first line is read as the latest version.
		string offlineSource = "buildversion.txt";
		string latestVersion = String.Empty;
		if (File.Exists(offlineSource))
		{
			StreamReader versionFile = new StreamReader(offlineSource);
			latestVersion = versionFile.ReadLine();
			versionFile.Close();
		}
		else
		{
			SetError(FormattedLocString.Format(new LocString(new LocId("fd40054c"), "File not found: {0}", "{0} = file name"), offlineSource));
			yield break;
		}

		Debug.Log("GetLatestVersion=" + latestVersion);

		//get latest patch
		int idx1 = System.Convert.ToInt16(curVersion);
		int idx2 = System.Convert.ToInt16(latestVersion);

		string dlFile = string.Empty;
		int dlIdx2 = 0;

		// Tries every target from current to latest and keeps the last file found, i.e. the
		// highest: with current 5, latest 8 and files for 5_6 and 5_8, it picks 5_8 and
		// patchVersion 8. When none is found, patchVersion is "0" and downloadlink is empty.
		if (idx1 < idx2)
		{
			for (int x = idx1; x <= idx2; x++)
			{
				string oTestFile = String.Format("{0}_{1}_{2}" + kPatchExtension, buildTarget, idx1, x);
				if (File.Exists(oTestFile))
				{
					dlFile = oTestFile;
					dlIdx2 = x;
				}
			}
		}

		settingsDict.Add("latestVersion", idx2.ToString());
		settingsDict.Add("patchVersion", dlIdx2.ToString());
		settingsDict.Add("downloadlink", dlFile);
	}

	/// <summary>
	/// Compares thisVersion with latestVersion as integers; a missing thisVersion is logged and
	/// treated as needing an update.
	/// </summary>
	private bool NeedsToUpdate(Dictionary<string, string> settingsDict)
	{
		if (settingsDict.ContainsKey("thisVersion"))
		{
			int currentVersion = int.Parse(settingsDict["thisVersion"]);
			int latestVersion = int.Parse(settingsDict["latestVersion"]);

			Debug.Log("NeedsToUpdate? thisVersion=" + currentVersion + " onlineVersion=" + latestVersion);
			if (currentVersion < latestVersion)
			{
				return true;
			}

			return false;
		}
		Debug.LogError("settingsDict has no thisVersion!");
		return true;
	}

	/// <summary>
	/// Compares the running launcher's own build number with the server's latest version.
	/// </summary>
	private bool PatchClientNeedsToUpdate(Dictionary<string, string> settingsDict)
	{
		// use app version because correct values aren't available at the moment
		int currentVersion = GameVersion.Build;
		int latestVersion = int.Parse(settingsDict["latestVersion"]);

		Debug.Log("PatchClientNeedsToUpdate? thisVersion=" + currentVersion + " onlineVersion=" + latestVersion);
		if (currentVersion < latestVersion)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Unzips the downloaded launcher build (downloadlink, rewritten by DownloadPatchFile) into the
	/// launcher temp folder and removes that folder on failure; the caller moves the files into
	/// place.
	/// </summary>
	private IEnumerator InstallPatchClient(Dictionary<string, string> settingsDict)
	{
		m_currentPatchStatus = PatchStatus.unzipping;
		m_statusText = new LocString(new LocId("9df5d642"), "Unzipping patch client...");
		// Yielding one frame lets Update show the new status before the unzip starts.
		yield return 0;

		string patchFile = settingsDict["downloadlink"];
		string tmpRoot = PatchClientTMPFolder();
		yield return StartCoroutine(UnzipUpdate(patchFile, tmpRoot));
		if (m_currentPatchStatus == PatchStatus.failed)
		{
			DeleteDirectory(tmpRoot);
			yield break;
		}

		Debug.Log("Installed patch client " + settingsDict["latestVersion"] + " to temp directory.");
	}

	/// <summary>
	/// Samples only when more than 800 ms have passed since the previous sample: e.g. 400,000 bytes
	/// over 1000 ms gives 400,000 bytes per second and moves the bar to 0.6 × the reported
	/// percentage.
	/// </summary>
	private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
	{
		DateTime webdownloadCheck = DateTime.Now;
		long bytesDelta = e.BytesReceived - m_bytesDownloadedLastUpdate;
		TimeSpan timeDelta = webdownloadCheck - m_timeBytesLastUpdated;
		if (timeDelta.TotalMilliseconds > kNetworkStatsUpdateDelay)
		{
			m_webClientDLSpeedBytesSecond = (bytesDelta) / (timeDelta.TotalMilliseconds / 1000d);
			m_downloadProgressPercent = e.ProgressPercentage / 100f;
			CurrentProgressPercent = m_downloadProgressPercent * kDownloadMaxProgress;
			m_bytesDownloadedLastUpdate = e.BytesReceived;
			m_timeBytesLastUpdated = webdownloadCheck;
		}
	}

	/// <summary>
	/// A failed download leaves its exception text in m_downloadErrorString.
	/// </summary>
	private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
	{
		if (e.Error != null)
		{
			m_downloadErrorString = new NotLocalizedString(e.Error.ToString());
		}
	}

	/// <summary>
	/// Folder for downloads, DHT data and patch start markers: the current directory on Windows,
	/// elsewhere a hidden folder in the home folder, created on demand.
	/// </summary>
	private string TouchVarPath()
	{
		if (IsWindows())
		{
			return Environment.CurrentDirectory;
		}

		string strHomePath = GetHomeFolder() + "/.SotA.GameTMP/";

		if (!Directory.Exists(strHomePath))
		{
			Directory.CreateDirectory(strHomePath);
		}
        
		return strHomePath;
	}

	private string GetDhtFilePath()
	{
		return TouchVarPath() + "/DhtNodes";
	}

	private string GetDownloadsDirectory()
	{
		return TouchVarPath() + "/Downloads/";
	}

	private static string GetCurrentDirectory()
	{
		return Directory.GetCurrentDirectory();
	}

	private string GetPatchStartedFilePath(string patchVersion)
	{
		return TouchVarPath() + "/" + patchVersion + kPatchStartFileExtension;
	}

	/// <summary>
	/// Deletes every start marker and reports whether any existed.
	/// </summary>
	private bool CheckForAndDeletePatchStartFiles()
	{
		var dirInfo = new DirectoryInfo(TouchVarPath());
		FileInfo[] files = dirInfo.GetFiles(string.Format("*{0}", kPatchStartFileExtension));

		bool patchStartedFilesFound = false;

		foreach (FileInfo f in files)
		{
			patchStartedFilesFound = true;
			UtilsPatcher.DeleteFile(f.FullName);
		}

		return patchStartedFilesFound;
	}

	/// <summary>
	/// Offline, it only checks that downloadlink names an existing local file. Online, it downloads
	/// the torrent file to the downloads folder and, when the torrent manager is enabled, downloads
	/// the payload through it. On success downloadlink is rewritten to the local path.
	/// </summary>
	private IEnumerator DownloadPatchFile(Dictionary<string, string> settingsDict, bool offLine, bool patchClientFile)
	{
		m_statusText = new LocString(new LocId("052f4d55"), "Starting download...");
		m_currentPatchStatus = PatchStatus.downloading;
		string fileDownloadURL = settingsDict["downloadlink"];
		Debug.Log("Starting download of " + fileDownloadURL);
		if (offLine)
		{
			if (!File.Exists(fileDownloadURL))
			{
				SetError(FormattedLocString.Format(new LocString(new LocId("3fc739c3"), "File not found: {0}", "{0} = file name"), fileDownloadURL));
				yield break;
			}
		}
		else
		{
			// E.g. target "T", version 120 and patch 121 give <downloads>T_120_121.torrent.
			string destinationFilename = string.Format("{0}{1}_{2}_{3}{4}", GetDownloadsDirectory(), settingsDict["BuildTarget"],
			settingsDict["thisVersion"], settingsDict["patchVersion"], kTorrentExtension);

			m_bytesDownloadedLastUpdate = 0;
			m_timeBytesLastUpdated = DateTime.Now;
			m_downloadErrorString = null;

			// A fresh chain is built with every .cer file in the Certs folder beside the settings
			// file as extra certificates and with revocation checks off.
			ServicePointManager.ServerCertificateValidationCallback += (object o, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) => {
				// only chain errors may be passed by the whitelist below; a host name mismatch is refused
				if ((errors & ~SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None)
				{
					return false;
				}
				X509Chain newChain = new X509Chain();
				string whitelistPath = GetCurrentDirectory() + "/" + m_settingsFilePath.Replace(kPatcherSettingsFile, string.Empty) + "Certs/";
				string[] entries = Directory.GetFileSystemEntries(whitelistPath, "*.cer");
				foreach (string entry in entries)
				{
					newChain.ChainPolicy.ExtraStore.Add(new X509Certificate2(entry));
				}

				newChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				bool valid = newChain.Build((X509Certificate2)certificate);

				// Every status other than an untrusted root is logged as an error.
				foreach (X509ChainStatus status in newChain.ChainStatus)
				{
					if (status.Status != X509ChainStatusFlags.UntrustedRoot)
					{
						Debug.LogError("Cert chain verification error status:" + status.Status);
					}
				}

				// an untrusted root is only accepted when it is one of the whitelisted certificates
				bool rootWhitelisted = false;
				if (newChain.ChainElements.Count > 0)
				{
					X509Certificate2 root = newChain.ChainElements[newChain.ChainElements.Count - 1].Certificate;
					foreach (X509Certificate2 trusted in newChain.ChainPolicy.ExtraStore)
					{
						if (trusted.Thumbprint == root.Thumbprint)
						{
							rootWhitelisted = true;
						}
					}
				}
				// Accepted when the chain builds, or when its only problem is an untrusted root
				// whose thumbprint matches one of the folder's certificates.
				return valid || (rootWhitelisted && newChain.ChainStatus.Length == 1 && newChain.ChainStatus[0].Status == X509ChainStatusFlags.UntrustedRoot);
			};
			// Yields once per frame until the request finishes.
			WWW www = new WWW(fileDownloadURL);

			while (!www.isDone)
			{
				yield return string.Empty;
			}

			try
			{
				// The response bytes are written before the error check; a write failure stops
				// here with its own error.
				File.WriteAllBytes(destinationFilename, www.bytes);
			}
			catch
			{
				m_downloadErrorString = FormattedLocString.Format(new LocString(new LocId("a6ccf5a7"), "Could not write to path: {0}", "{0} = file path"), destinationFilename);
				SetError(m_downloadErrorString);
				yield break;
			}
			if (!string.IsNullOrEmpty(www.error))
			{
				m_downloadErrorString = new NotLocalizedString(www.error);
			}

			// Torrent path: the torrent file just written is handed to the manager, which fetches
			// the payload.
			if (m_monoTorrentManager.Enabled)
			{
				// A failed torrent file download stops before anything is added.
				if (!string.IsNullOrEmpty(LocStringExt.GetLocalizedText(m_downloadErrorString)))
				{
					SetError(FormattedLocString.Format(new LocString(new LocId("1290d419"), "Download failed for: {0}", "{0} = URL"), fileDownloadURL));
					yield break;
				}

				// check if there is sufficient space for seeding before starting to add a torrent
				// which will automatically start downloading the Patch and seeding it...
				ulong freeDiskSpace = PatchClientUtils.GetFreeDiskSpace(GetDownloadsDirectory());
				long torrentDownloadSize = m_monoTorrentManager.GetDownloadSizeForTorrent(destinationFilename);
				bool diskSpaceCheckPassed = false;

				while (!diskSpaceCheckPassed)
				{
					// Both values must be positive for the check to apply: e.g. a 500 MB payload
					// needs 2000 MB free. Zero from either side skips the check.
					if (freeDiskSpace > 0 && torrentDownloadSize > 0)
					{
						// convert freeDiskSpace to megabytes
						int freeDiskSpaceMB = (int)(freeDiskSpace / 1048576);
						// convert torrentDownloadSize to megabytes
						m_patchSizeMB = (int)(torrentDownloadSize / 1048576);

						int requiredFreeSpace = m_patchSizeMB * kDownloadSpaceMultiplicationFactor;

						Debug.Log("Free Disk Space MB: " + freeDiskSpaceMB + " and Free Space Req MB: " + m_patchSizeMB);

						if (freeDiskSpaceMB < requiredFreeSpace)
						{
							SetError(kErrorMessageNotEnoughDiskSpace, true);

							// Waits each frame for the user to press ignore or to restart.
							while (m_errorIgnoreState == ErrorIgnoreState.WaitingForResponse)
							{
								yield return 0;
							}

							// Anything but an explicit ignore fails the download, including the
							// NoIgnoreResponse a restart sets.
							if (m_errorIgnoreState != ErrorIgnoreState.YesIgnore)
							{
								m_currentPatchStatus = PatchStatus.failed;
								yield break;
							}
							// Ignoring new check
							diskSpaceCheckPassed = true;

							// return to the previous state
							InitializePanels();
						}
						else
						{
							diskSpaceCheckPassed = true;
						}
					}
					else
					{
						// allow instance where we did not receive decent values for free space and torrent download size
						diskSpaceCheckPassed = true;
					}

					if (!diskSpaceCheckPassed)
					{
						// Refresh free disk space value and try again
						freeDiskSpace = PatchClientUtils.GetFreeDiskSpace(GetDownloadsDirectory());
					}

					yield return string.Empty;
				}

				Debug.Log("Add torrent " + destinationFilename);
				if (!m_monoTorrentManager.AddTorrent(destinationFilename))
				{
					Debug.LogError("Failed to AddTorrent " + destinationFilename);
					SetError(FormattedLocString.Format(new LocString(new LocId("9193620d"), "Download failed for: {0}", "{0} = URL"), fileDownloadURL));
					yield break;
				}

				m_patchDownloadStartTime = DateTime.Now;

				// PollWatchedTorrent stays true while the payload is still downloading; each frame
				// refreshes text, speeds and progress.
				while (m_monoTorrentManager.PollWatchedTorrent())
				{
					if (patchClientFile)
					{
						m_statusText = FormattedLocString.Format(new LocString(new LocId("90bca2e4"), "Downloading patch client version {0}: {1}%", "{0} = version number, {1} = progress percentage"), settingsDict["patchVersion"], Math.Round(m_monoTorrentManager.ActiveDownloadProgressPercent));
					}
					else
					{
						m_statusText = FormattedLocString.Format(new LocString(new LocId("71c74766"), "Downloading patch {0} -> {1}: {2}%", "{0} = current version number, {1} = patch version number, {2} = progress percentage"), settingsDict["thisVersion"], settingsDict["patchVersion"], Math.Round(m_monoTorrentManager.ActiveDownloadProgressPercent));
					}

					int KBPerSecDown = m_monoTorrentManager.GlobalDownloadSpeed / kByteConversionFactor;
					int KBPerSecUp = m_monoTorrentManager.GlobalUploadSpeed / kByteConversionFactor;

					ILocString speedDown;
					// Above 1024 KB/s the speed is shown in MB with two decimals, e.g. 2560 KB/s
					// reads "2.5 MB/s".
					if (KBPerSecDown > kByteConversionFactor)
					{
						speedDown = FormattedLocString.Format(new LocString(new LocId("430bbf18"), "Download: {0} MB/s", "{0} = download speed"), Math.Round((decimal)KBPerSecDown / kByteConversionFactor, 2));
					}
					else
					{
						speedDown = FormattedLocString.Format(new LocString(new LocId("c1c3e0a3"), "Download: {0} KB/s", "{0} = download speed"), KBPerSecDown);
					}

					ILocString speedUp;
					if (KBPerSecUp > kByteConversionFactor)
					{
						speedUp = FormattedLocString.Format(new LocString(new LocId("5a679a5e"), "Upload: {0} MB/s", "{0} = upload speed"), Math.Round((decimal)KBPerSecUp / kByteConversionFactor, 2));
					}
					else
					{
						speedUp = FormattedLocString.Format(new LocString(new LocId("34723eaf"), "Upload: {0} KB/s", "{0} = upload speed"), KBPerSecUp);
					}
					// Upload speed is shown only when P2P is enabled in the preferences.
					if (m_patchClientPreferences.UseBitTorrent)
					{
						m_statusTextLine2 = FormattedLocString.Format(new NotLocalizedString("{0} {1}"), speedDown, speedUp);
					}
					else
					{
						m_statusTextLine2 = speedDown;
					}

					// The manager reports 0 to 100; it is scaled into the 0 to 0.6 download part
					// of the bar.
					m_downloadProgressPercent = (float)m_monoTorrentManager.ActiveDownloadProgressPercent / 100f;

					CurrentProgressPercent = m_downloadProgressPercent * kDownloadMaxProgress;
					yield return string.Empty;
				}

				m_patchDownloadTime = DateTime.Now - m_patchDownloadStartTime;

				// The destination now names the payload: a .zip for launcher targets, a game patch
				// file otherwise; with torrents disabled the name keeps the torrent extension.
				if (BuildTargetIsPatcher(settingsDict))
				{
					destinationFilename = destinationFilename.Replace(kTorrentExtension, kPatcherBuildTargetFileExtension);
				}
				else
				{
					destinationFilename = destinationFilename.Replace(kTorrentExtension, kPatchExtension);
				}
			}

			// reset m_statusTextLine2
			m_statusTextLine2 = null;

			// Catches errors recorded on the path that skips the torrent manager.
			if (!string.IsNullOrEmpty(LocStringExt.GetLocalizedText(m_downloadErrorString)))
			{
				SetError(FormattedLocString.Format(new LocString(new LocId("a9c379b9"), "Download failed for: {0}", "{0} = URL"), fileDownloadURL));
				yield break;
			}

			// InstallPatch and InstallPatchClient read the file from here.
			settingsDict["downloadlink"] = destinationFilename;
		}
	}

	/// <summary>
	/// Unzips into &lt;patch temp&gt;/&lt;patchVersion&gt;/, writes the start marker, runs the
	/// action list, deletes the marker, fixes permissions off Windows, then removes the temp root.
	/// Every failure also removes the temp root, and only full success advances thisVersion.
	/// </summary>
	private IEnumerator InstallPatch(Dictionary<string, string> settingsDict)
	{
		m_currentPatchStatus = PatchStatus.unzipping;
		m_statusText = FormattedLocString.Format(new LocString(new LocId("3e422054"), "Unzipping patch {0}...", "{0} = version number"), settingsDict["patchVersion"]);
		yield return 0;

		string patchFile = settingsDict["downloadlink"];

		string tmpRoot = PatchTMPFolder();
		string tmpFolder = tmpRoot + settingsDict["patchVersion"] + "/";

		m_patchApplicationStartTime = DateTime.Now;

		yield return StartCoroutine(UnzipUpdate(patchFile, tmpFolder));
		if (m_currentPatchStatus == PatchStatus.failed)
		{
			DeleteDirectory(tmpRoot);
			yield break;
		}

		m_currentPatchStatus = PatchStatus.applying;
		m_statusText = FormattedLocString.Format(new LocString(new LocId("bb93a55d"), "Applying update {0} -> {1}", "{0} = current version number, {1} = patch version number"), settingsDict["thisVersion"], settingsDict["patchVersion"]);
		yield return 0;

		// Written before any game file changes, so an interruption leaves the marker for the next
		// startup to find.
		if (!WritePatchStartedFile(settingsDict["patchVersion"]))
		{
			DeleteDirectory(tmpRoot);
			yield break;
		}

		yield return StartCoroutine(ProcessUpdateData(tmpFolder));
		if (m_currentPatchStatus == PatchStatus.failed)
		{
			DeleteDirectory(tmpRoot);
			yield break;
		}

		// A missing marker at this point fails the install.
		if (!DeletePatchStartedFile(settingsDict["patchVersion"]))
		{
			DeleteDirectory(tmpRoot);
			yield break;
		}

		// chmod's capital X adds execute only to directories and files already executable by
		// someone.
		if (!IsWindows())
		{
			Debug.Log("Fixing up permissions: chmod -R ugo+X \"" + GetParentDirOfGame() + "\"");
			Process.Start("chmod", "-R ugo+X \"" + GetParentDirOfGame() + "\"");
		}

		// reset m_statusTextLine2
		m_statusTextLine2 = null;

		m_statusText = new LocString(new LocId("c6b5d88c"), "Cleanup...");
		yield return 0;

		DeleteDirectory(tmpRoot);

		TimeSpan patchApplicationTime = DateTime.Now - m_patchApplicationStartTime;

		Debug.Log("Applied patch " + settingsDict["patchVersion"] + " on version " + settingsDict["thisVersion"] + " latest=" + settingsDict["latestVersion"] + " downloadLink=" + settingsDict["downloadlink"]);

		// e.g. 300 MB downloaded in 60 seconds gives 300 × 1024 / 60 = 5120 KB/s.
		double averageDLSpeedKBps = Math.Round((m_patchSizeMB * kByteConversionFactor)/m_patchDownloadTime.TotalSeconds, 2);
		PortDebug.LogFormat("PatchMetrics, DownloadSizeMB={0}, AverageSpeedKBps={1}, DownloadTimeSeconds={2}, ApplicationTimeSeconds={3}, TotalTimeSeconds={4}", m_patchSizeMB, averageDLSpeedKBps,
			Math.Round(m_patchDownloadTime.TotalSeconds, 2), Math.Round(patchApplicationTime.TotalSeconds, 2), Math.Round(m_patchDownloadTime.TotalSeconds + patchApplicationTime.TotalSeconds, 2));

		// The patch's target becomes the current version.
		settingsDict["thisVersion"] = settingsDict["patchVersion"];
	}

	private bool DeletePatchStartedFile(string patchVersion)
	{
		string patchStartedFilePath = GetPatchStartedFilePath(patchVersion);
		Debug.Log("DeletePatchStartedFile: " + patchStartedFilePath);

		if (!File.Exists(patchStartedFilePath))
		{
			SetError(new LocString(new LocId("363d5fd8"), "Patching completion error!"));
			return false;
		}

		UtilsPatcher.DeleteFile(patchStartedFilePath);
		return true;
	}

	private bool WritePatchStartedFile(string patchVersion)
	{
		string patchStartedFilePath = GetPatchStartedFilePath(patchVersion);
		Debug.Log("WritePatchStartedFile: " + patchStartedFilePath);

		try
		{
			StreamWriter sw = File.CreateText(patchStartedFilePath);
			sw.WriteLine(patchVersion);
			sw.Close();
		}
		catch (Exception e)
		{
			SetError(new NotLocalizedString(e.Message));
			return false;
		}

		return true;
	}

	/// <summary>
	/// Keeps the 6 newest torrent files by creation time and deletes older ones with their
	/// payloads, e.g. 9 torrents lose the 3 oldest. Launcher zips are trimmed the same way, and any
	/// failure is only logged.
	/// </summary>
	private void CleanupDownloadedPatches()
	{
		//leave the 6 most recent patch files
		int keepNumFiles = 6;

		try
		{
			var dirInfo = new DirectoryInfo(GetDownloadsDirectory());

			FileSystemInfo[] files = dirInfo.GetFileSystemInfos(string.Format("*{0}", kTorrentExtension));
			var sortedFiles = files.OrderByDescending(f => f.CreationTime);
			int idx = 0;

			foreach (var patchFileInfo in sortedFiles)
			{
				if (idx < keepNumFiles) { idx++; continue; }

				string unzippedFilepath = patchFileInfo.FullName.Replace(kTorrentExtension, kPatchExtension);

				UtilsPatcher.DeleteFile(patchFileInfo.FullName);
				UtilsPatcher.DeleteFile(unzippedFilepath);
			}

			// clean patcher files
			files = dirInfo.GetFileSystemInfos(string.Format("*{0}_0_*{1}", kPatcherBuildTargetAddition, kPatcherBuildTargetFileExtension));
			sortedFiles = files.OrderByDescending(f => f.CreationTime);
			idx = 0;

			foreach (var patchFileInfo in sortedFiles)
			{
				if (idx < keepNumFiles) { idx++; continue; }

				UtilsPatcher.DeleteFile(patchFileInfo.FullName);
			}

		}
		catch
		{
			Debug.LogWarning("There was a problem while trying to cleanup download patches");
		}
	}

	/// <summary>
	/// Each line is an action letter followed by a path relative to both the unzipped folder and
	/// the game directory. Lines of three characters or fewer are skipped, and the first failure
	/// stops the walk with the file closed.
	/// </summary>
	private IEnumerator ProcessUpdateData(string folder)
	{
		folder = folder.Replace('\\', '/');
		string patchData = folder + kPatchDataFilename;

		Debug.Log(patchData);
		if (File.Exists(patchData))
		{
			StreamReader tr = new StreamReader(patchData);
			string patchInfoLine = tr.ReadLine();
			while (patchInfoLine != null)
			{
				if (patchInfoLine.Length > 3)
				{
					// E.g. "Ndata/a.bin" reads <folder>data/a.bin and writes <game
					// dir>/data/a.bin.
					string from = (folder + patchInfoLine.Substring(1)).Replace('\\', '/');

					string to = Path.Combine(GetParentDirOfGame(), patchInfoLine.Substring(1)).Replace('\\', '/');

					// Do some sanity checking before operations on files
					string fromParent = Directory.GetParent(from).FullName.Replace('\\', '/') + '/';
					string toParent = Directory.GetParent(to).FullName.Replace('\\', '/') + '/';
					if (!(fromParent).Contains(folder))
					{
						SetError(FormattedLocString.Format(new LocString(new LocId("a637604d"), "Cannot grab file outside of source folder! {0} and {1}", "{0} = parent directory path, {1} = directory path"), fromParent, folder));
						tr.Close();
						yield break;
					}
					if (!(toParent).Contains(GetParentDirOfGame()))
					{
						SetError(FormattedLocString.Format(new LocString(new LocId("ebe6bc0e"), "Cannot write to file outside of current dir! {0} and {1}", "{0} = parent directory path, {1} = game directory"), toParent, GetParentDirOfGame()));
						tr.Close();
						yield break;
					}
					else
					{
						m_statusTextLine2 = FormattedLocString.Format(new LocString(new LocId("bda13186"), "Patching {0}", "{0} = file name"), Path.GetFileName(to));
					}

					// EnsureFolders creates only the parents of the target, plus the target itself
					// when the entry ends in '/'.
					if (patchInfoLine.Substring(0, 1) == "C")
					{
						// CREATE
						// if doesn't exist, make it
						EnsureFolders(to);
					}
					else if (patchInfoLine.Substring(0, 1) == "E")
					{
						// EDIT
						// edits of files that are not part of this patch are skipped
						if (File.Exists(from))
						{
							// The delta needs an existing file to patch.
							if (!File.Exists(to))
							{
								SetError(FormattedLocString.Format(new LocString(new LocId("cbb6be73"), "One of the patch files does not exist! {0} OR {1}", "{0} = file name, {1} = file name"), from, to));
								tr.Close();
								yield break;
							}

							yield return StartCoroutine(ApplyPatch(from, to));

							if (m_currentPatchStatus == PatchStatus.failed)
							{
								SetError(new LocString(new LocId("ca2a265f"), "Could not apply patch (Developer: see logfile)"));
								tr.Close();
								yield break;
							}
						}
					}
					else if (patchInfoLine.Substring(0, 1) == "N")
					{
						// NEW
						if (!File.Exists(from))
						{
							SetError(FormattedLocString.Format(new LocString(new LocId("7427e461"), "Copy file does not exist! {0}", "{0} = file name"), from));
							tr.Close();
							yield break;
						}

						EnsureFolders(to);

						if (File.Exists(to))
						{
							File.Delete(to);
						}
						File.Move(from, to);
					}
					else if (patchInfoLine.Substring(0, 1) == "R")
					{
						// REMOVE
						if (Directory.Exists(to))
						{
							DeleteDirectory(to);
						}
						else if (File.Exists(to))
						{
							File.Delete(to);
						}
					}
					else
					{
						SetError(FormattedLocString.Format(new LocString(new LocId("589ae8a9"), "Invalid patch data, unknown action: [{0}]", "{0} = patch data"), patchInfoLine));
						tr.Close();
						yield break;
					}
				}

				patchInfoLine = tr.ReadLine();
			}
			tr.Close();

			// reset m_statusTextLine2
			m_statusTextLine2 = null;
		}
		else
		{
			SetError(FormattedLocString.Format(new LocString(new LocId("f862b1f0"), "Invalid patch data, no {0} file found! Searched for: [{1}]", "{0} = file name, {1} = patch data"), kPatchDataFilename, patchData));
			yield break;
		}
	}

	/// <summary>
	/// Starts the process with redirected output and no window, then yields each frame until both
	/// the Exited event and HasExited report it done. Output is read only after exit; a nonzero
	/// exit code logs both streams and sets a failure.
	/// </summary>
	private IEnumerator ExecuteExternal(string processName, ProcessStartInfo startInfo)
	{
		int exitCode = 0;
		string strStdErr = null;
		string strStdOut = null;

		startInfo.UseShellExecute = false;
		startInfo.CreateNoWindow = true;
		startInfo.RedirectStandardError = true;
		startInfo.RedirectStandardOutput = true;
		strStdErr = null;
		strStdOut = null;
		try
		{
			m_xDeltaRunning = true;
			m_xDeltaProcess = Process.Start(startInfo);
		}
		catch
		{
			m_xDeltaRunning = false;
			Debug.LogError(string.Format("{0} command failed!  Process unable to start! ['{1} {2}'] [Dir={3}]", processName, startInfo.FileName, startInfo.Arguments, startInfo.WorkingDirectory));
			SetError(new LocString(new LocId("d588e146"), "Patch failed to apply"));
			yield break;
		}
		if (m_xDeltaProcess != null)
		{
			m_xDeltaProcess.Exited += new System.EventHandler(process_Exited);
			m_xDeltaProcess.EnableRaisingEvents = true;
			while (m_xDeltaRunning || !m_xDeltaProcess.HasExited)
			{
				// We need to synch the wait with the end of the Unity frame due to potential issue with SendMessage calls made inside the process exit handler
				yield return string.Empty;
			}

			using (StreamReader sr = m_xDeltaProcess.StandardOutput)
			{
				strStdOut = sr.ReadToEnd();
			}
			using (StreamReader sr = m_xDeltaProcess.StandardError)
			{
				strStdErr = sr.ReadToEnd();
			}
			exitCode = m_xDeltaProcess.ExitCode;
		}
		else
		{
			SetError(new LocString(new LocId("3196f76e"), "Patch failed to apply, could not start process"));
			yield break;
		}
		if (exitCode != 0)
		{
			Debug.LogError(string.Format("{0} command failed! ['{1} {2}'] [Dir={3}] [StdOut={4},StdErr={5},Exit={6}]", processName, startInfo.FileName, startInfo.Arguments, startInfo.WorkingDirectory, strStdOut, strStdErr, exitCode));
			SetError(FormattedLocString.Format(new LocString(new LocId("357a88c9"), "{0} command failed!", "{0} = command"), processName));
			yield break;
		}

		Debug.Log(strStdOut);
	}

	/// <summary>
	/// Raised on a worker thread; the coroutine polls the flag on the main thread.
	/// </summary>
	private void process_Exited(object sender, System.EventArgs e)
	{
		m_xDeltaRunning = false;
	}

	/// <summary>
	/// Copies the target to "&lt;target&gt;.original", which must not exist yet, then runs xdelta3
	/// to rebuild the target from that copy and the delta file. The copy is deleted on every path,
	/// and a failed delete also fails the patch.
	/// </summary>
	private IEnumerator ApplyPatch(string from, string to)
	{
		if (DEBUG_LOGGING)
		{
			Debug.Log("BEFORE md5=" + UtilsPatcher.MD5FromFile(to));
		}

		string backup = to + ".original";
		ProcessStartInfo startInfo = new ProcessStartInfo();
		bool brk = false;
		try
		{
			File.Copy(to, backup);

			string args = "-f -d -s \"" + backup + "\" \"" + from + "\" \"" + to + "\"";

			startInfo.FileName = GetPatchBin();
			startInfo.Arguments = args;
			startInfo.WorkingDirectory = GetCurrentDirectory();
			File.SetAttributes(startInfo.FileName, File.GetAttributes(startInfo.FileName) | unchecked((FileAttributes)0x80000000));
		}
		catch (Exception e)
		{
			SetError(FormattedLocString.Format(new LocString(new LocId("4ae6e6ac"), "Problem applying patch: {0}", "{0} = error message"), e.ToString()));
			brk = true;
		}
		if (!brk)
		{
			yield return StartCoroutine(ExecuteExternal("XDelta", startInfo));
		}
		if (m_currentPatchStatus == PatchStatus.failed)
		{
			brk = true;
		}
		try
		{
			File.Delete(backup);
		}
		catch (Exception e)
		{
			SetError(FormattedLocString.Format(new LocString(new LocId("b707c446"), "Problem deleting files: {0}", "{0} = error message"), e.ToString()));
			brk = true;
		}

		if (brk)
			yield break;

		if (DEBUG_LOGGING)
		{
			Debug.Log("AFTER md5=" + UtilsPatcher.MD5FromFile(to));
		}
	}

	private void SymlinkChromium()
	{
		/*
		 *  Ensure Chromium Embedded Framework is symlinked to Shroud of the Avatar.app, since Mac .app Contents is ephemeral
		 *  Using a symlink is the supported method as cp may alter the code signature which will be flagged as code tampering.
		 * 
		 *  We are executing this operation after an install because the Frameworks dir might not exist to be symlinked while updating
		 *  We can also run the command every boot as a preventative measure
		 */
		string currentDirectory = Directory.GetCurrentDirectory().Replace("\\", "\\\\").Replace("\"", "\\\"");
		// Backslashes and double quotes are escaped so each path fits inside the double quotes of
		// the ln arguments.
		string appName = kPatcherNameApp.Replace("\\", "\\\\").Replace("\"", "\\\"");
		// -sf replaces any existing link, so repeating this every boot is harmless.
		string lnArgs = string.Format("-sf \"{0}/{1}/Shroud of the Avatar.app/Contents/Frameworks/Chromium Embedded Framework.framework\" \"{0}/{1}/Contents/Frameworks\"", currentDirectory, appName);
		Debug.Log("symlinking Chromium framework:\nln " + lnArgs);
		Process ps = new Process();
		ps.StartInfo.FileName = "ln";
		ps.StartInfo.Arguments = lnArgs;
		ps.StartInfo.UseShellExecute = false;
		ps.StartInfo.RedirectStandardOutput = true;

		ps.Start();

		// need to wait until Chromium finishes symlinking before Resetting, since start would initiate the game
		ps.WaitForExit();
	}

	/// <summary>
	/// Runs ZipUtils.UnZip on a worker via BeginInvoke and yields each frame until it completes;
	/// EndInvoke rethrows any unzip exception, which becomes a disk space error.
	/// </summary>
	private IEnumerator UnzipUpdate(string patchfile, string tmpFolder)
	{
		EnsureFolders(tmpFolder);

		ZipUtils.ZipProgressUpdated += ZipUtil_ZipProgressUpdated;

		Action<string, string> unzipAction = ZipUtils.UnZip;
		IAsyncResult result = unzipAction.BeginInvoke(patchfile, tmpFolder, null, null);

		while (!result.IsCompleted)
		{
			// We need to synch the wait with the end of the Unity frame due to potential issue with SendMessage calls made inside the process exit handler
			yield return string.Empty;
		}

		// reset m_statusTextLine2
		m_statusTextLine2 = null;

		// unsubscribe so that the 100% status of Unzip doesn't overwrite our next status
		ZipUtils.ZipProgressUpdated -= ZipUtil_ZipProgressUpdated;

		try
		{
			unzipAction.EndInvoke(result);
			Debug.Log("Unzipped to:" + tmpFolder);
		}
		catch (Exception)
		{
			SetError(FormattedLocString.Format(new NotLocalizedString("{0} {1}"), new LocString(new LocId("60796ca8"), "Couldn't unzip the latest update, do you have sufficient disk space?"), patchfile));
		}
	}

	/// <summary>
	/// Maps unzip percentage into the bar after the download part, e.g. 50% gives 0.6 + 0.5 × 0.25
	/// = 0.725.
	/// </summary>
	void ZipUtil_ZipProgressUpdated(object sender, ZipUtils.ZipUtilProgressEventArgs e)
	{
		if (!string.IsNullOrEmpty(e.FileName))
		{
			m_statusText = FormattedLocString.Format(new LocString(new LocId("a60bcd08"), "Unzipping {0}% complete...", "{0} = progress percentage"), e.progressPercent);
			m_statusTextLine2 = FormattedLocString.Format(new LocString(new LocId("5fa5edcb"), "Extracting {0}", "{0} = file name"), e.FileName);
			CurrentProgressPercent = (kDownloadMaxProgress + ((e.progressPercent / 100) * kUnzipMaxProgressPercent));
		}
	}

	/// <summary>
	/// Strips a trailing "Documents" folder from the documents path, e.g. "/home/u/Documents" gives
	/// "/home/u".
	/// </summary>
	private static string GetHomeFolder()
	{
		return Regex.Replace(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"[\/]Documents$", string.Empty);
	}

	/// <summary>
	/// Relative to the working directory on Windows, otherwise a hidden folder in the home folder;
	/// created on every call.
	/// </summary>
	private static string PatchTMPFolder()
	{
		string patchTMPFolder = IsWindows() ? "PatcherTMP/" : GetHomeFolder() + "/.SotA.PatcherTMP/";
		EnsureFolders(patchTMPFolder);
		return patchTMPFolder;
	}

	private static string PatchClientTMPFolder()
	{
		EnsureFolders(kPatchClientTempPath);
		return kPatchClientTempPath;
	}

	/// <summary>
	/// Treats the last segment as a file name and creates each prefix before it, e.g. "a/b/c.txt"
	/// creates "a" and then "a/b", while "a/b/" creates both. Empty segments are skipped, so a
	/// leading '/' yields absolute prefixes such as "/home".
	/// </summary>
	private static void EnsureFolders(string path)
	{
		path = path.Replace('\\', '/');
		string[] partsToFolder = path.Split('/');
		for (int i = 0; i < partsToFolder.Length - 1; i++)
		{
			string folderToVerify = partsToFolder[i];

			if (i > 0)
			{
				for (int j = i - 1; j >= 0; j--)
				{
					folderToVerify = partsToFolder[j] + '/' + folderToVerify;
				}
			}

			if (folderToVerify == string.Empty)
				continue;
			if (!Directory.Exists(folderToVerify))
			{
				Directory.CreateDirectory(folderToVerify);
			}
		}
	}

	/// <summary>
	/// Returns the first line of the game version file, or null when the file is missing.
	/// </summary>
	private string GetGameVersion()
	{
		string gameVersion = null;
		if (File.Exists(m_gameVersionFilePath))
		{
			using (StreamReader versionFile = new StreamReader(m_gameVersionFilePath))
			{
				gameVersion = versionFile.ReadLine();
			}
		}
		return gameVersion;
	}

	/// <summary>
	/// Only these three keys are written back, replacing the file; the server and download keys are
	/// not kept between runs.
	/// </summary>
	private void WriteNewSettingsFile(Dictionary<string, string> settingsDict)
	{
		Debug.Log("Saving new settings file: " + m_settingsFilePath + "  version=" + settingsDict["thisVersion"]);
		m_statusText = new LocString(new LocId("20648b7d"), "Saving settings...");
		StreamWriter sw = File.CreateText(m_settingsFilePath);
		sw.WriteLine("universalPatchInfo=" + settingsDict["universalPatchInfo"]);
		sw.WriteLine("thisVersion=" + settingsDict["thisVersion"]);
		sw.WriteLine("BuildTarget=" + settingsDict["BuildTarget"]);
		sw.Close();
	}

	private string GetParentDirOfGame()
	{
		return GetSharedFileDirectory();
	}

	/// <summary>
	/// On Mac, the launcher's own app bundle folder under the working directory; elsewhere the
	/// working directory itself. Backslashes are turned into '/'.
	/// </summary>
	public static string GetSharedFileDirectory()
	{
		string fileDirectory;
		if (IsMac())
		{
			fileDirectory = Path.Combine(GetCurrentDirectory(), kPatcherDataFolderOSX.Replace(".app/Contents/Data/", ".app/"));
		}
		else
		{
			fileDirectory = GetCurrentDirectory();
		}
		return fileDirectory.Replace('\\', '/');
	}

	/// <summary>
	/// Returns the single matching game executable (Linux picks the *64 or *86 variant by pointer
	/// size), or an empty string when there are none, several, or an exception.
	/// </summary>
	private string GetExecutableInDir(string currentDir)
	{
		string gameExecutable = string.Empty;
		try
		{
			string[] files;

			if (IsWindows())
			{
				files = Directory.GetFileSystemEntries(currentDir, kGameName + ".exe");
			}
			else
			{
				files = Directory.GetFileSystemEntries(currentDir, kGameName + "." + (IsLinux() ? ((IntPtr.Size == 8) ? "*64" : "*86") : "*"));
			}

			if (files.Length == 1)
			{
				gameExecutable = files[0];
			}
		}
		catch
		{
			// Ignore exception
		}
		return gameExecutable;
	}

	private string GetExecutable()
	{
		return GetExecutableInDir(GetParentDirOfGame());
	}

	/// <summary>
	/// Hidden file "~/.{basename}.pid" on Mac and Linux, "{basename}.pid" in the working directory
	/// on Windows.
	/// </summary>
	private string GetProcessIdFilePath(string basename = "SotA")
	{
		if (IsMac() || IsLinux())
		{
			return GetHomeFolder() + "/." + basename + ".pid";
		}
		else
		{
			return Path.Combine(Directory.GetCurrentDirectory(), basename + ".pid");
		}

	}

	/// <summary>
	/// The first *.app whose name contains the game name supplies the first file in its
	/// Contents/MacOS folder; the result is empty if nothing is found.
	/// </summary>
	private string GetMacAppExecutable()
	{
		DirectoryInfo parentDir = new DirectoryInfo(GetParentDirOfGame());
		foreach (DirectoryInfo app in parentDir.GetDirectories("*.app"))
		{

			if (app.Name.Contains(kGameName))
			{
				string gameExecutableDir = app.FullName + "/Contents/MacOS/";
				Debug.Log("Getfile for:" + gameExecutableDir);
				DirectoryInfo macAppExecDir = new DirectoryInfo(gameExecutableDir);
				FileInfo[] amcFileInfo = macAppExecDir.GetFiles("*");
				foreach (FileInfo amcFile in amcFileInfo)
				{
					Debug.Log("AMcfile: " + amcFile.FullName);
					return amcFile.FullName;
				}

				return string.Empty;
			}
		}

		return string.Empty;
	}

	private static bool IsWindows()
	{
		return (Application.platform == RuntimePlatform.WindowsEditor ||
				Application.platform == RuntimePlatform.WindowsPlayer);
	}
	private static bool IsMac()
	{
		return (Application.platform == RuntimePlatform.OSXEditor ||
				Application.platform == RuntimePlatform.OSXPlayer);
	}
	private static bool IsLinux()
	{
		return (Application.platform == RuntimePlatform.LinuxPlayer);
	}

	/// <summary>
	/// Loops each frame until m_inSeedingMode is cleared. With torrents enabled, it seeds old
	/// torrents and shows totals and speeds; otherwise it blanks the labels. Both variants call
	/// UpdateCheckRestart every 10 minutes when auto checks are on. Because this runs inside Start,
	/// that restart waits until this loop ends and Start releases its guard.
	/// </summary>
	private IEnumerator StartSeeding()
	{
		// set the progress bar to solid for seeding mode
		m_patchingToggleController.Toggle(false);
		m_currentPatchStatus = PatchClientGUI.PatchStatus.startinggame;
		DateTime lastUpdateCheckTime = DateTime.Now;

		m_inSeedingMode = true;

		m_headlineText = null;
		m_statusText = null;
		m_statusTextLine2 = null;

		if (m_monoTorrentManager.Enabled && m_patchClientPreferences.UseBitTorrent)
		{
			m_seedingToggleController.Toggle(true);
			m_monoTorrentManager.SeedOldTorrents();

			while (m_inSeedingMode)
			{
				long bytesUploaded = m_monoTorrentManager.TotalBytesUploaded;

				// Above 1024 KB the total shows whole megabytes, e.g. 5,000,000 bytes is 4882 KB
				// and reads "Uploaded 4 MBs".
				if (bytesUploaded / kByteConversionFactor > kByteConversionFactor)
				{
					m_seedingTotalLabel.SetText(FormattedLocString.Format(new LocString(new LocId("d616d264"), "Uploaded {0} MBs", "{0} = amount uploaded"), (bytesUploaded / kByteConversionFactor / kByteConversionFactor).ToString()));
				}
				else
				{
					m_seedingTotalLabel.SetText(FormattedLocString.Format(new LocString(new LocId("4eb8a9ed"), "Uploaded {0} KBs", "{0} = amount uploaded"), (bytesUploaded / kByteConversionFactor).ToString()));
				}

				m_seedingDownloadSpeedLabel.SetText(FormattedLocString.Format(new LocString(new LocId("ff9f8dbb"), "Download: {0} KB/s", "{0} = download speed"), m_monoTorrentManager.GlobalDownloadSpeed / kByteConversionFactor));
				m_seedingUploadSpeedLabel.SetText(FormattedLocString.Format(new LocString(new LocId("2d13b6ba"), "Upload {0} KB/s", "{0} = upload speed"), m_monoTorrentManager.GlobalUploadSpeed / kByteConversionFactor));

				CurrentProgressPercent = kProgressCompleteValue;

				if (m_patchClientPreferences.AutoUpdateChecking && (DateTime.Now - lastUpdateCheckTime) > TimeSpan.FromMinutes(kNumMinutesPerAutoUpdateCheck))
				{
					lastUpdateCheckTime = DateTime.Now;
					UpdateCheckRestart();
				}

				// We need to synch the wait with the end of the Unity frame due to potential issue with SendMessage calls made inside the process exit handler
				yield return string.Empty;
			}
		}
		else
		{
			m_seedingToggleController.Toggle(false);
			m_seedingTotalLabel.text = null;
			m_seedingDownloadSpeedLabel.text = null;
			m_seedingUploadSpeedLabel.text = null;

			while (m_inSeedingMode)
			{
				if (m_patchClientPreferences.AutoUpdateChecking && (DateTime.Now - lastUpdateCheckTime) > TimeSpan.FromMinutes(kNumMinutesPerAutoUpdateCheck))
				{
					lastUpdateCheckTime = DateTime.Now;
					UpdateCheckRestart();
				}

				// We need to synch the wait with the end of the Unity frame due to potential issue with SendMessage calls made inside the process exit handler
				yield return string.Empty;
			}
		}
	}

	/// <summary>
	/// Resolves the executable, builds the argument string and starts the game. It then closes the
	/// launcher when torrents are disabled or close-on-play is set, otherwise it seeds.
	/// </summary>
	private IEnumerator StartGame()
	{
		m_startGameAtEndOfStartRoutine = false;

		m_statusText = new LocString(new LocId("989ec8e3"), "About to start game...");

		if (IsMac())
		{
			SymlinkChromium();
		}

		string filename = IsMac() ? GetMacAppExecutable() : GetExecutable();

		if (filename == string.Empty)
		{
			SetError(new LocString(new LocId("063e0a27"), "Sorry, can't find game to launch!"));
			yield break;
		}

		m_currentPatchStatus = PatchStatus.startinggame;

		if (!File.Exists(filename))
		{
			SetError(new LocString(new LocId("0b28641f"), "Could not find the application when trying to execute the game!"));
			yield break;
		}

		Process Proc = new Process();
		Proc.StartInfo.FileName = filename;

		string argumentString = string.Empty;

		if (IsWindows() || IsLinux())
		{
			argumentString += "-single-instance ";
		}

		if (IsLinux())
		{
			// Environment variables can only be set for a process started without the shell, hence
			// the flag beside it.
			Proc.StartInfo.EnvironmentVariables["XMODIFIERS"] = string.Empty;
			Proc.StartInfo.UseShellExecute = false;
		}

		if (IsWindows() && m_patchClientPreferences.EnableBorderlessWindowMode)
		{
			argumentString += "-popupwindow ";
		}

		if (!string.IsNullOrEmpty(m_patchClientPreferences.LaunchArguments))
		{
			argumentString += m_patchClientPreferences.LaunchArguments + " ";
		}

		// Points the game's log at the data folder beside the launcher; see logFile.
		if (!string.IsNullOrEmpty(logFile))
		{
			argumentString += string.Format("-logFile \"{0}\" ", logFile);
		}

		Debug.Log("arguments: " + argumentString);

		// Keeps the previous run's log as .prev before the new game overwrites it.
		BackupPreviousLog();

		Proc.StartInfo.Arguments = argumentString;

		Debug.Log("Starting game at: " + filename);
		try
		{
			// Stamped before Start, so the 15-second launch guard also covers a start that is
			// still in progress.
			m_timeGameLastStarted = DateTime.Now;
			Proc.Start();
		}
		catch
		{
			SetError(FormattedLocString.Format(new LocString(new LocId("8fc6081f"), "Error while starting executable at path: {0}", "{0} = file path"), filename));
			yield break;
		}

		if (!m_monoTorrentManager.Enabled || m_patchClientPreferences.CloseLauncherOnPlay)
		{
			// This will start the game and close the launcher
			ApplicationClosePatchClient();
		}
		else
		{
			yield return StartCoroutine(StartSeeding());
		}
	}

	/// <summary>
	/// Finds the single launcher executable in the first *Standalone*Patcher folder under the
	/// launcher temp folder, starts it with +UpdatePatchClient naming this launcher's folder, then
	/// quits.
	/// </summary>
	private void StartTempPatchClient(string addtlArgs = "")
	{
		m_statusText = new LocString(new LocId("7029bcca"), "About to start temporary patch client...");

		string tmpRoot = PatchClientTMPFolder();
		string[] patchClientTMPDirs = Directory.GetDirectories(tmpRoot, "*Standalone*Patcher");
		if (patchClientTMPDirs.Length == 0)
		{
			SetError(FormattedLocString.Format(new LocString(new LocId("3439ba09"), "Can't write to temporary directory at: {0}", "{0} = directory path"), tmpRoot));
			return;
		}

		string tmpPath = string.Empty;

		string[] ExeFiles = Directory.GetFileSystemEntries(patchClientTMPDirs[0], kPatcherNameExecutableMatchingPattern);
		if (ExeFiles.Length == 1)
		{
			tmpPath = ExeFiles[0];
		}
		else
		{
			SetError(new LocString(new LocId("82a97f9f"), "Sorry, some problem prevents the launcher to update itself!"));
			return;
		}

		m_currentPatchStatus = PatchStatus.startinggame;
		Process Proc = new Process();
		// The quoted argument carries this launcher's root folder, two levels above the data
		// folder on Mac and one elsewhere.
		string args = "\"+UpdatePatchClient=" + Application.dataPath + (IsMac() ? "/../../\"" : "/../\"") + " " + addtlArgs;
		if (IsMac())
		{
			Proc.StartInfo.FileName = tmpPath + "/Contents/MacOS/" + kPatcherName;
			Proc.StartInfo.Arguments = args;
		}
		else
		{
			Proc.StartInfo.FileName = tmpPath;
			Proc.StartInfo.Arguments = args;
		}

		Debug.Log("Starting temp patch client: \"" + Proc.StartInfo.FileName + "\" " + Proc.StartInfo.Arguments);
		Proc.Start();

		// This will start the game and close the launcher
		ApplicationClosePatchClient();
	}

	/// <summary>
	/// Starts the single launcher executable found in searchPath (on Mac the binary inside its
	/// bundle), optionally passing +PatchClientUpdated with this launcher's folder and the extra
	/// arguments, then quits this launcher. Zero or several matches only show an error.
	/// </summary>
	private void StartMainPatchClient(string searchPath, bool patchClientUpdatedFlag = true, string addtlArgs = "")
	{
		m_statusText = new LocString(new LocId("0d2a3e80"), "About to start main patch client...");

		// Assumes one patch client...
		string tmpPath = string.Empty;

		string[] ExeFiles = Directory.GetFileSystemEntries(searchPath, kPatcherNameExecutableMatchingPattern);

		if (ExeFiles.Length == 1)
		{
			tmpPath = Path.GetFullPath(ExeFiles[0]);
		}
		else
		{
			SetError(FormattedLocString.Format(new LocString(new LocId("56958f9b"), "Error during launcher update - can't find new launcher at: {0}", "{0} = file path"), searchPath));
			return;
		}

		m_currentPatchStatus = PatchStatus.startinggame;
		Process Proc = new Process();
		string cmdLine = string.Empty;
		if (patchClientUpdatedFlag)
		{
			cmdLine = "\"+PatchClientUpdated=" + Application.dataPath + (IsMac() ? "/../../\"" : "/../\"");
		}
		cmdLine += " " + addtlArgs;

		if (IsMac())
		{
			Proc.StartInfo.FileName = tmpPath + "/Contents/MacOS/" + kPatcherName;
			Proc.StartInfo.Arguments = cmdLine;
		}
		else
		{
			Proc.StartInfo.FileName = tmpPath;
			Proc.StartInfo.Arguments = cmdLine;
		}

		Debug.Log("About to start main patch client: \"" + Proc.StartInfo.FileName + "\" " + Proc.StartInfo.Arguments);
		Proc.Start();

		// This will start the game and close the launcher
		ApplicationClosePatchClient();
	}

	/// <summary>
	/// Non-ignorable errors set the status to failed; ignorable ones leave the status alone and set
	/// WaitingForResponse for the waiting coroutine. Both show the error dialog and hide every
	/// other dialog, and allowForce shows or hides the force launch button.
	/// </summary>
	private void SetError(ILocString err, bool allowIgnore = false, bool allowForce = true)
	{
		Debug.LogWarning("SetError: " + err);
		m_forceLaunchButtonToggleController.Toggle(allowForce);
		if (!allowIgnore)
		{
			m_currentPatchStatus = PatchStatus.failed;
			m_errorIgnoreState = ErrorIgnoreState.IgnoreNotAllowed;
			m_ignoreErrorButtonToggleController.Toggle(false);
		}
		else
		{
			m_errorIgnoreState = ErrorIgnoreState.WaitingForResponse;
			m_ignoreErrorButtonToggleController.Toggle(true);
		}
		m_errorMessage = err;

		m_errorDialogInfoString.SetText(m_errorMessage);

		m_errorDialog.Show();

		m_patchInfoDialog.Hide();
		m_optionsDialog.Hide();
		m_exitWhilePatchingConfirmationDialog.Hide();
		m_upgradeAndAddonDialog.Hide();
	}

	/// <summary>
	/// Recursive delete through UtilsPatcher.DeleteFolderRecursive.
	/// </summary>
	public static void DeleteDirectory(string target_dir)
	{
		DirectoryInfo dInfo = new DirectoryInfo(target_dir);
		UtilsPatcher.DeleteFolderRecursive(dInfo);
	}

	/// <summary>
	/// The game's data folder is built beside the parent of this launcher's data folder and created
	/// if missing; creation failures are only logged.
	/// </summary>
	private string logFile
	{
		get
		{
			string filePath = string.Format("{0}{1}Shroud of the Avatar_Data", Directory.GetParent(Application.dataPath).FullName,
				Path.DirectorySeparatorChar);
			if (!Directory.Exists(filePath))
			{
				try
				{
					Directory.CreateDirectory(filePath);
				}
				catch
				{
					Debug.LogWarningFormat("Unable to create directory: {0}", filePath);
				}
			}
			return string.Format("{0}{1}{2}", filePath, Path.DirectorySeparatorChar, kLogFileName);
		}
	}

	private const string kLogFileName = "sota_log.txt";
	
	/// <summary>
	/// Replaces any old .prev copy with the current log; failures are only logged.
	/// </summary>
	public void BackupPreviousLog()
	{
		string logPath = logFile;

		if (File.Exists(logPath))
		{
			try
			{
				string logPath_prev = logPath + ".prev";
				if (File.Exists(logPath_prev))
				{
					File.Delete(logPath_prev);
				}
				File.Copy(logPath, logPath_prev);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Could not backup previous log! " + e);
			}
		}
	}
}
