// Stand-in for the Unity player's scene loading: builds the launcher scene in code and fills PatchClientGUI's serialized fields as a loaded scene would.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace LauncherHost
{
	public class LauncherScene
	{
		private const BindingFlags kInstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public GameObject Root { get; private set; }
		public PatchClientGUI Launcher { get; private set; }

		/// <summary>
		/// Builds every object inactive, fills the serialized fields, then activates the root, so Awake
		/// sees a filled scene as after Unity's deserialization.
		/// </summary>
		public static LauncherScene Build()
		{
			LauncherScene scene = new LauncherScene();
			scene.BuildObjects();
			scene.Root.SetActive(true);
			return scene;
		}

		/// <summary>
		/// "m_optionsButton" gives "OptionsButton".
		/// </summary>
		public static string ObjectName(string fieldName)
		{
			string name = fieldName.StartsWith("m_") ? fieldName.Substring(2) : fieldName;
			return char.ToUpperInvariant(name[0]) + name.Substring(1);
		}

		/// <summary>
		/// The object of that name under the root, active or not (names compare case-insensitively).
		/// </summary>
		public GameObject Find(string name)
		{
			return Find(Root.transform, name);
		}

		private static GameObject Find(Transform t, string name)
		{
			if (string.Equals(t.gameObject.name, name, StringComparison.OrdinalIgnoreCase))
			{
				return t.gameObject;
			}
			for (int i = 0; i < t.childCount; ++i)
			{
				GameObject found = Find(t.GetChild(i), name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private void BuildObjects()
		{
			Root = new GameObject("Launcher");
			Root.SetActive(false);
			Root.AddComponent<UIPanel>();
			Launcher = Root.AddComponent<PatchClientGUI>();

			Field<UITexture>("m_backgroundTexture", Root);
			Texture[] backgrounds = new Texture[3];
			for (int i = 0; i < backgrounds.Length; ++i)
			{
				backgrounds[i] = new Texture2D(4, 4);
				backgrounds[i].name = "Background" + (i + 1);
			}
			SetField(Launcher, "m_backgrounds", backgrounds);

			Field<UIButton>("m_patchNotesButton", Root);
			Field<UIButton>("m_instructionsButton", Root);
			Field<UIButton>("m_optionsButton", Root);

			GameObject upgrade = Field<DialogUI>("m_upgradeAndAddonDialog", Root).gameObject;
			Field<UIButton>("m_upgradeAndAddonButton", upgrade);
			Field<UIButton>("m_launchGameButton", upgrade);

			GameObject patchInfo = Field<DialogUI>("m_patchInfoDialog", Root).gameObject;
			Field<UILabel>("m_patchInfoHeadline", patchInfo);
			Field<UILabel>("m_patchInfoStatusLabel", patchInfo);
			Field<UILabel>("m_patchInfoDownloadSpeedLabel", patchInfo);
			Field<UILabel>("m_patchInfoStepLabel", patchInfo);
			GameObject patchingProgress = Child("PatchingProgress", patchInfo);
			patchingProgress.AddComponent<UISprite>().spriteName = "ProgressBarAnimated";
			GameObject seedingPanel = Child("SeedingPanel", patchInfo);
			seedingPanel.SetActive(false);
			Field<UILabel>("m_seedingTotalLabel", seedingPanel);
			Field<UILabel>("m_seedingDownloadSpeedLabel", seedingPanel);
			Field<UILabel>("m_seedingUploadSpeedLabel", seedingPanel);
			Field<UIButton>("m_seedingButton", seedingPanel);

			GameObject error = Field<DialogUI>("m_errorDialog", Root).gameObject;
			Field<UILabel>("m_errorDialogInfoString", error);
			Field<UIButton>("m_retryButton", error);
			GameObject forceLaunch = Field<UIButton>("m_forceLaunchButton", error).gameObject;
			GameObject ignoreError = Field<UIButton>("m_ignoreErrorButton", error).gameObject;

			GameObject options = Field<DialogUI>("m_optionsDialog", Root).gameObject;
			Field<UIToggle>("m_enableP2PCheckbox", options);
			Field<UIInput>("m_maxUploadInput", options);
			Field<UIInput>("m_p2pListenPortInput", options);
			Field<UIInput>("m_launchArgumentInput", options);
			Field<UIToggle>("m_closeOnPlayCheckbox", options);
			UIToggle borderless = Field<UIToggle>("m_enableBorderlessWindowModeCheckbox", options);
			GameObject languagePopup = Field<UIPopupList>("m_languagePopup", options).gameObject;
			languagePopup.SetActive(false);
			Field<UIButton>("m_optionsCloseButton", options);

			BuildExitDialog(Field<ConfirmationDialogUI>("m_exitWhilePatchingConfirmationDialog", Root));

			GameObject toggles = Child("ToggleControllers", Root);
			SetToggles(Field<ToggleController>("m_patchingToggleController", toggles), patchingProgress, null);
			SetToggles(Field<ToggleController>("m_seedingToggleController", toggles), seedingPanel, null);
			SetToggles(Field<ToggleController>("m_forceLaunchButtonToggleController", toggles), forceLaunch, null);
			SetToggles(Field<ToggleController>("m_ignoreErrorButtonToggleController", toggles), ignoreError, null);
			SetToggles(Field<ToggleController>("m_borderlessWindowModeToggleController", toggles), null, borderless.GetComponent<UIWidget>());
			SetToggles(Field<ToggleController>("m_languagePopupToggleController", toggles), languagePopup, null);

			// Unlike Unity's scene loading, which leaves an unassigned serialized field null, this
			// throws InvalidOperationException if any field of PatchClientGUI that carries
			// [SerializeField] is still null. Because of DeclaredOnly, fields from base classes
			// are not checked, and neither are public fields that lack the attribute.
			foreach (FieldInfo field in typeof(PatchClientGUI).GetFields(kInstanceFields))
			{
				if (field.IsDefined(typeof(SerializeField), false) && field.GetValue(Launcher) == null)
				{
					throw new InvalidOperationException("The launcher scene has no object for " + field.Name);
				}
			}
		}

		private void BuildExitDialog(ConfirmationDialogUI dialog)
		{
			GameObject go = dialog.gameObject;
			UILabel message = Component<UILabel>("DialogLabel", go);
			message.text = "An update is being installed. Quit anyway?";
			UIButton confirm = Component<UIButton>("ConfirmButton", go);
			UIButton cancel = Component<UIButton>("CancelButton", go);
			UILabel confirmLabel = Component<UILabel>("ConfirmLabel", confirm.gameObject);
			confirmLabel.text = "Quit";
			UILabel cancelLabel = Component<UILabel>("CancelLabel", cancel.gameObject);
			cancelLabel.text = "Cancel";
			SetField(dialog, "confirmButton", confirm);
			SetField(dialog, "cancelButton", cancel);
			SetField(dialog, "dialogLabel", message);
			SetField(dialog, "confirmLabel", confirmLabel);
			SetField(dialog, "cancelLabel", cancelLabel);
		}

		/// <summary>
		/// One ActiveStateToggle (shown while ON) and/or one ColorToggle (grey while OFF); the other
		/// arrays are empty, as an inspector leaves them.
		/// </summary>
		private static void SetToggles(ToggleController controller, GameObject activeTarget, UIWidget colorTarget)
		{
			SetField(controller, "m_activeStateToggles", Toggles<ToggleController.ActiveStateToggle>(activeTarget));
			SetField(controller, "m_colorToggles", Toggles<ToggleController.ColorToggle>(colorTarget));
			SetField(controller, "m_colliderToggles", new ToggleController.ColliderToggle[0]);
			SetField(controller, "m_parentTransformToggles", new ToggleController.ParentTransformToggle[0]);
			SetField(controller, "m_positionToggles", new ToggleController.PositionToggle[0]);
			SetField(controller, "m_subToggleControllers", new ToggleController[0]);
		}

		private static T[] Toggles<T>(UnityEngine.Object target) where T : new()
		{
			if (target == null)
			{
				return new T[0];
			}
			T toggle = new T();
			SetField(toggle, "m_objectToToggle", target);
			return new T[] { toggle };
		}

		/// <summary>
		/// Creates the object a serialized field names under parent and assigns it to the field.
		/// </summary>
		private T Field<T>(string fieldName, GameObject parent) where T : Component
		{
			T component = Component<T>(ObjectName(fieldName), parent);
			SetField(Launcher, fieldName, component);
			return component;
		}

		/// <summary>
		/// A child object with T and what T is drawn with: dialogs get a panel, controls a sprite.
		/// </summary>
		private static T Component<T>(string name, GameObject parent) where T : Component
		{
			GameObject go = Child(name, parent);
			if (typeof(DialogUI).IsAssignableFrom(typeof(T)))
			{
				go.AddComponent<UIPanel>();
			}
			else if (typeof(T) == typeof(UIButton) || typeof(T) == typeof(UIToggle) || typeof(T) == typeof(UIInput) || typeof(T) == typeof(UIPopupList))
			{
				go.AddComponent<UISprite>().spriteName = typeof(T).Name;
			}
			return go.AddComponent<T>();
		}

		private static GameObject Child(string name, GameObject parent)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		private static void SetField(object target, string fieldName, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(fieldName, kInstanceFields);
				if (field != null)
				{
					field.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, fieldName);
		}
	}
}
