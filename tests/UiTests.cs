/*
 * Drives UI components in the simulated player. Each test builds GameObjects, writes their private
 * serialized fields through reflection as the inspector would, pumps frames with Player.RunFrame
 * or Player.RunUntil, and checks widget state. The constructor resets the player, points the
 * executable path at a fresh temp folder and creates Resources under Application.dataPath, which
 * the font, localization and launcher tests read from. Dispose restores the old path and working
 * directory, reloads the font settings and deletes the folder. Set, Get, Enable, Asset and Custom
 * are the reflection helpers shared by all tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LauncherHost;
using UnityEngine;
using Xunit;

/// <summary>
/// UI components on the engine and NGUI stand-ins, and the launcher scene of the start
/// program.
/// </summary>
[Collection("Player")]
public class UiTests : IDisposable
{
	/// <summary>
	/// DeclaredOnly limits each lookup to one type's own fields. Set, Get and Asset therefore walk
	/// BaseType themselves, which also reaches private fields of base classes that GetField on a
	/// derived type would not return.
	/// </summary>
	private const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	private readonly string m_folder;
	private readonly string m_oldExecutablePath;
	private readonly string m_oldDirectory;

	public UiTests()
	{
		Player.Reset();
		// Saved so that Dispose can put them back; the launcher test changes ExecutablePath again.
		m_oldExecutablePath = Player.ExecutablePath;
		m_oldDirectory = Directory.GetCurrentDirectory();
		// The N-format Guid gives each test instance its own folder.
		m_folder = Path.Combine(Path.GetTempPath(), "uitests-" + Guid.NewGuid().ToString("N"));
		Player.ExecutablePath = Path.Combine(m_folder, "UiTest.exe");
		// CreateDirectory also creates any missing parent folders.
		Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources"));
	}

	public void Dispose()
	{
		Player.Reset();
		Directory.SetCurrentDirectory(m_oldDirectory);
		Player.ExecutablePath = m_oldExecutablePath;
		// Reloaded once the old path and directory are back, so later tests don't keep settings
		// loaded from this test's folder.
		GlobalFontSettingsManager.LoadSettings();
		Directory.Delete(m_folder, true);
	}

	private static GameObject Make(string name, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			// Passing false keeps the child's local transform as created instead of preserving its
			// world position.
			go.transform.SetParent(parent.transform, false);
		}
		return go;
	}

	/// <summary>
	/// Searches the runtime type first and then each base type, and sets the first field with that
	/// name. A derived field therefore hides a base field of the same name. Throws
	/// MissingFieldException when no type in the chain declares the field, so a renamed field fails
	/// the test at once.
	/// </summary>
	private static void Set(object target, string field, object value)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, kFields);
			if (f != null)
			{
				f.SetValue(target, value);
				return;
			}
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	/// <summary>
	/// Follows the same search order and failure rule as Set.
	/// </summary>
	private static object Get(object target, string field)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, kFields);
			if (f != null)
			{
				return f.GetValue(target);
			}
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	/// <summary>
	/// Enables the named setting of a settings asset and sets its value fields.
	/// </summary>
	private static object Enable(object settings, string field, params object[] values)
	{
		object setting = Get(settings, field);
		Set(setting, "m_enabled", true);
		// The values are name/value pairs. For example, "m_style", Outline, "m_color", blue sets
		// two fields. An odd count throws IndexOutOfRangeException at values[i + 1].
		for (int i = 0; i < values.Length; i += 2)
		{
			Set(setting, (string)values[i], values[i + 1]);
		}
		return setting;
	}

	/// <summary>
	/// A new asset whose serializable class fields hold fresh instances, as Unity's serializer
	/// leaves them.
	/// </summary>
	private static T Asset<T>() where T : ScriptableObject
	{
		T asset = ScriptableObject.CreateInstance<T>();
		// Walks from T up to but not including ScriptableObject. Only null fields whose own type
		// carries [Serializable] and is concrete get an instance, so setting blocks exist before
		// Enable reads them.
		for (Type t = typeof(T); t != typeof(ScriptableObject); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(kFields))
			{
				if (f.GetValue(asset) == null && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && !f.FieldType.IsAbstract)
				{
					f.SetValue(asset, Activator.CreateInstance(f.FieldType));
				}
			}
		}
		return asset;
	}

	/// <summary>
	/// Builds a Custom-type SerializedColor that holds c, the form these tests use for literal
	/// colors.
	/// </summary>
	private static ColorAsset.SerializedColor Custom(Color c)
	{
		ColorAsset.SerializedColor color = new ColorAsset.SerializedColor();
		Set(color, "m_colorType", ColorAsset.SerializedColor.ColorType.Custom);
		Set(color, "m_color", c);
		return color;
	}

	private static void Click(GameObject go)
	{
		// Sends OnClick with no argument, as a click would reach the object's handlers.
		UICamera.Notify(go, "OnClick", null);
	}

	[Fact]
	public void DialogUI_ShowsAndHidesItsWidgetsOverTime()
	{
		GameObject go = Make("Dialog");
		go.AddComponent<UIPanel>();
		UILabel label = Make("Label", go).AddComponent<UILabel>();
		label.text = "hello";
		DialogUI dialog = go.AddComponent<DialogUI>();
		List<string> events = new List<string>();
		dialog.onShowStarted += d => events.Add("show");
		dialog.onShowFinished += d => events.Add("shown");
		dialog.onHideStarted += d => events.Add("hide");
		dialog.onHideFinished += d => events.Add("hidden");
		// A fresh dialog keeps its widgets invisible until it is shown.
		Assert.False(label.isVisible);

		Assert.True(dialog.Show());
		Assert.True(dialog.Shown && dialog.Visible && !dialog.FullyVisible);
		// Show returns true only when it changes state; a second call while shown returns false.
		Assert.False(dialog.Show());
		Assert.True(Player.RunUntil(() => dialog.FullyVisible, 5));
		Assert.True(label.isVisible);

		Assert.True(dialog.Hide());
		// Hide clears Shown at once, but Visible stays true until the fade-out ends.
		Assert.True(!dialog.Shown && dialog.Visible);
		Assert.True(Player.RunUntil(() => !dialog.Visible, 5));
		Assert.False(label.isVisible);
		Assert.Equal(new[] { "show", "shown", "hide", "hidden" }, events);

		// A show during a hide wins: the widgets come back and stay.
		dialog.Show();
		Assert.True(Player.RunUntil(() => dialog.FullyVisible, 5));
		dialog.Hide();
		dialog.Show();
		// A predicate that is never true just pumps frames for 0.5, so a leftover hide would have
		// time to finish.
		Player.RunUntil(() => false, 0.5);
		Assert.True(dialog.Visible && dialog.FullyVisible && label.isVisible);

		go.SetActive(false);
		// Show returns false on an inactive object.
		Assert.False(dialog.Show());
	}

	[Fact]
	public void ConfirmationDialogUI_ShowsArgsAndCallsBackOnce()
	{
		GameObject go = Make("Confirm");
		// Awake and OnEnable of the components added below wait until activation, after the fields
		// have been written.
		go.SetActive(false);
		go.AddComponent<UIPanel>();
		UILabel message = Make("Message", go).AddComponent<UILabel>();
		GameObject confirm = Make("Confirm", go);
		confirm.AddComponent<UISprite>();
		GameObject cancel = Make("Cancel", go);
		cancel.AddComponent<UISprite>();
		UILabel confirmLabel = Make("ConfirmLabel", confirm).AddComponent<UILabel>();
		UILabel cancelLabel = Make("CancelLabel", cancel).AddComponent<UILabel>();
		ConfirmationDialogUI dialog = go.AddComponent<ConfirmationDialogUI>();
		Set(dialog, "confirmButton", confirm.AddComponent<UIButton>());
		Set(dialog, "cancelButton", cancel.AddComponent<UIButton>());
		Set(dialog, "dialogLabel", message);
		Set(dialog, "confirmLabel", confirmLabel);
		Set(dialog, "cancelLabel", cancelLabel);
		go.SetActive(true);

		dialog.SetData(new ConfirmationDialogArgs(new NotLocalizedString("Quit?"), new NotLocalizedString("Yes"), new NotLocalizedString("No")));
		Assert.Equal(new[] { "Quit?", "Yes", "No" }, new[] { message.text, confirmLabel.text, cancelLabel.text });
		// Any data other than ConfirmationDialogArgs throws ArgumentException.
		Assert.Throws<ArgumentException>(() => dialog.SetData(42));

		int confirmed = 0;
		int cancelled = 0;
		dialog.Show(() => confirmed++, () => cancelled++);
		Assert.True(Player.RunUntil(() => dialog.FullyVisible && message.isVisible, 5));
		Click(confirm);
		Assert.Equal(1, confirmed);
		// The confirm click runs the confirm callback once and starts hiding straight away.
		Assert.False(dialog.Shown);
		Assert.True(Player.RunUntil(() => !dialog.Visible, 5));
		Assert.False(message.isVisible);

		dialog.Show(() => confirmed++, () => cancelled++);
		Click(cancel);
		Assert.Equal(1, cancelled);

		// Hiding an open dialog cancels it; a second Show answers the first caller with cancel.
		Assert.True(Player.RunUntil(() => !dialog.Visible, 5));
		dialog.Show(() => confirmed++, () => cancelled++);
		dialog.Hide();
		Assert.Equal(2, cancelled);
		Assert.True(Player.RunUntil(() => !dialog.Visible, 5));
		dialog.Show(() => confirmed++, () => cancelled++);
		// The second Show answers the first caller with cancel (2 to 3) and takes over. Its own
		// cancel adds 10.
		dialog.Show(() => confirmed++, () => cancelled += 10);
		Assert.Equal(3, cancelled);
		Assert.Equal(1, confirmed);

		// A cancel callback that shows the dialog again leaves it open for its new caller.
		dialog.Hide();
		Assert.True(Player.RunUntil(() => !dialog.Visible, 5));
		dialog.Show(null, () => dialog.Show(() => confirmed++, () => cancelled++));
		Assert.True(Player.RunUntil(() => dialog.FullyVisible, 5));
		Click(cancel);
		// The Hide above answers the caller whose cancel adds 10, taking cancelled from 3 to 13.
		// The click then runs the re-showing callback. Its new caller is neither confirmed nor
		// cancelled, so the count stays 13 and the dialog stays shown.
		Assert.Equal(13, cancelled);
		Assert.True(dialog.Shown);
	}

	[Fact]
	public void ToggleController_DrivesItsTargetsFromOneState()
	{
		GameObject shownWhenOn = Make("On");
		GameObject shownWhenOff = Make("Off");
		UISprite sprite = Make("Sprite").AddComponent<UISprite>();
		GameObject go = Make("Toggles");
		go.SetActive(false);
		ToggleController controller = go.AddComponent<ToggleController>();
		// Two controllers sit on one object. Only controller lists sub as a sub-controller, beside
		// a null entry that it has to tolerate.
		ToggleController sub = go.AddComponent<ToggleController>();
		ToggleController.ActiveStateToggle on = new ToggleController.ActiveStateToggle();
		Set(on, "m_objectToToggle", shownWhenOn);
		ToggleController.ActiveStateToggle off = new ToggleController.ActiveStateToggle();
		Set(off, "m_objectToToggle", shownWhenOff);
		// With m_ActiveWhenOn false, the target is active when the state is OFF.
		Set(off, "m_ActiveWhenOn", false);
		ToggleController.ColorToggle color = new ToggleController.ColorToggle();
		Set(color, "m_objectToToggle", sprite);
		foreach (ToggleController c in new[] { controller, sub })
		{
			// Every toggle array and the sub list is written on both controllers. Only controller
			// gets the color toggle and the sub.
			Set(c, "m_activeStateToggles", c == controller ? new[] { on } : new[] { off });
			Set(c, "m_colorToggles", c == controller ? new[] { color } : new ToggleController.ColorToggle[0]);
			Set(c, "m_colliderToggles", new ToggleController.ColliderToggle[0]);
			Set(c, "m_parentTransformToggles", new ToggleController.ParentTransformToggle[0]);
			Set(c, "m_positionToggles", new ToggleController.PositionToggle[0]);
			Set(c, "m_subToggleControllers", c == controller ? new[] { null, sub } : new ToggleController[0]);
		}
		Set(controller, "m_initialState", ToggleController.ToggleState.OFF);
		// sub starts ON while controller starts OFF; the asserts below show controller's state
		// reaching sub.
		Set(sub, "m_initialState", ToggleController.ToggleState.ON);
		int changes = 0;
		controller.Changed += () => changes++;
		go.SetActive(true);
		controller.Toggle(true);
		Player.RunFrame();

		// Set before Start, so Start's initial OFF is not applied.
		Assert.Equal(ToggleController.ToggleState.ON, controller.State);
		Assert.True(shownWhenOn.activeSelf);
		Assert.False(shownWhenOff.activeSelf);
		// No colors are set on the ColorToggle, so ON gives white and OFF gives gray.
		Assert.Equal(Color.white, sprite.color);

		controller.Toggle(false);
		controller.Toggle(false);
		// The repeated Toggle(false) changes nothing, so Changed fired once for ON and once for
		// OFF.
		Assert.Equal(2, changes);
		// controller's OFF overrides sub's initial ON, and sub's inverted toggle activates
		// shownWhenOff.
		Assert.Equal(ToggleController.ToggleState.OFF, sub.State);
		Assert.False(shownWhenOn.activeSelf);
		Assert.True(shownWhenOff.activeSelf);
		Assert.Equal(Color.gray, sprite.color);

		// DEFAULT leaves every target as it is.
		controller.State = ToggleController.ToggleState.DEFAULT;
		Assert.True(shownWhenOff.activeSelf);
		Assert.Equal(Color.gray, sprite.color);
	}

	[Fact]
	public void LabelSpriteAndButtonSettings_ApplyEnabledSettingsThroughTheParentChain()
	{
		LabelSettings parentLabel = Asset<LabelSettings>();
		LabelSettings label = Asset<LabelSettings>();
		Set(label, "m_parentSettings", parentLabel);
		// The first name is the setting block and the rest are field/value pairs in it; here the
		// block and its field share a name.
		Enable(parentLabel, "m_fontSize", "m_fontSize", 20);
		Enable(parentLabel, "m_color", "m_color", Custom(Color.red));
		Enable(label, "m_fontSize", "m_fontSize", 30);
		Enable(label, "m_text", "m_textLoc", new SerializedLocString("Caption"));
		Enable(label, "m_effect", "m_style", UILabel.Effect.Outline, "m_color", Custom(Color.blue), "m_distance", new Vector2(2, 3));
		UILabel target = Make("Label").AddComponent<UILabel>();
		// No max-lines setting is enabled, so Apply must leave 4 in place. Apply(null) must not
		// throw.
		target.maxLineCount = 4;
		label.Apply(target);
		label.Apply(null);
		Assert.Equal(30, target.fontSize);
		// The child's 30 overrides the parent's 20, while the color, enabled only on the parent,
		// is inherited.
		Assert.Equal(Color.red, target.color);
		Assert.Equal(new SerializedLocString("Caption").LocalizedText, target.text);
		Assert.Equal(UILabel.Effect.Outline, target.effectStyle);
		Assert.Equal(Color.blue, target.effectColor);
		Assert.Equal(new Vector2(2, 3), target.effectDistance);
		Assert.Equal(4, target.maxLineCount);
		// HasColorSetting is true through the parent even though the child never enabled a color.
		Assert.True(label.HasColorSetting && !label.HasMaxLinesSetting);

		SpriteSettings parentSprite = Asset<SpriteSettings>();
		SpriteSettings sprite = Asset<SpriteSettings>();
		Set(sprite, "m_parentSettings", parentSprite);
		Enable(parentSprite, "m_spriteName", "m_spriteName", "Frame");
		Enable(sprite, "m_fillPasses", "m_fillPasses", 3);
		Enable(sprite, "m_gradient", "m_applyGradient", true, "m_topColor", Custom(Color.green), "m_bottomColor", Custom(Color.black));
		UISprite spriteTarget = Make("Sprite").AddComponent<UISprite>();
		sprite.Apply(spriteTarget);
		Assert.Equal("Frame", spriteTarget.spriteName);
		Assert.Equal(3, spriteTarget.fillPasses);
		Assert.True(spriteTarget.applyGradient);
		Assert.Equal(Color.green, spriteTarget.gradientTop);
		// No sprite color setting is enabled, so the color stays white. The gradient colors go
		// only to the gradient fields.
		Assert.Equal(Color.white, spriteTarget.color);

		ButtonSettings parentButton = Asset<ButtonSettings>();
		ButtonSettings button = Asset<ButtonSettings>();
		Set(button, "m_parentSettings", parentButton);
		Enable(parentButton, "m_hover", "m_color", Custom(Color.yellow));
		Enable(parentButton, "m_transition", "m_duration", 1f);
		Enable(button, "m_transition", "m_duration", 0.5f);
		Enable(button, "m_pressed", "m_color", Custom(Color.cyan));
		UIButton buttonTarget = Make("Button").AddComponent<UIButton>();
		Color disabled = buttonTarget.disabledColor;
		button.Apply(buttonTarget);
		Assert.Equal(Color.yellow, buttonTarget.hover);
		Assert.Equal(Color.cyan, buttonTarget.pressed);
		Assert.Equal(0.5f, buttonTarget.duration);
		// Hover comes only from the parent, and the child's 0.5 overrides the parent's 1. The
		// disabled color is untouched because no level enabled it.
		Assert.Equal(disabled, buttonTarget.disabledColor);
		Assert.True(button.HasHoverSetting && !button.HasDisabledSetting);
	}

	[Fact]
	public void ColorAsset_ResolvesCustomLinkedAndTextColors()
	{
		ColorAsset red = Asset<ColorAsset>();
		Set(red, "m_color", Custom(Color.red));
		ColorAsset link = Asset<ColorAsset>();
		ColorAsset.SerializedColor linked = new ColorAsset.SerializedColor();
		Set(linked, "m_colorType", ColorAsset.SerializedColor.ColorType.ColorAsset);
		Set(linked, "m_colorAsset", red);
		Set(link, "m_color", linked);
		// A ColorAsset-type color resolves through the linked asset's own color.
		Assert.Equal(Color.red, link.Color);

		// A missing asset and a loop between assets both give magenta.
		Set(linked, "m_colorAsset", null);
		Assert.Equal(Color.magenta, link.Color);
		Set(linked, "m_colorAsset", link);
		Assert.Equal(Color.magenta, link.Color);
		// A null SerializedColor converts to clear, not magenta.
		Assert.Equal(Color.clear, (Color)(ColorAsset.SerializedColor)null);

		ColorAsset.SerializedColor text = new ColorAsset.SerializedColor();
		Set(text, "m_colorType", ColorAsset.SerializedColor.ColorType.StandardTextColor);
		Set(text, "m_textColor", TextColor.Green);
		Assert.Equal(TextColor.Green.GetColor(), text.Color);
	}

	[Fact]
	public void GlobalFontSettings_LoadFromResourcesAndResolveColorsAndFonts()
	{
		string shipped = null;
		// Walks up from the test binaries' folder until src/Resources/GlobalFontSettings.asset
		// exists. If none is found, shipped stays null and File.Copy throws.
		for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null && shipped == null; d = d.Parent)
		{
			string candidate = Path.Combine(d.FullName, "src", "Resources", "GlobalFontSettings.asset");
			shipped = File.Exists(candidate) ? candidate : null;
		}
		string asset = Path.Combine(Application.dataPath, "Resources", "GlobalFontSettings.asset");
		File.Copy(shipped, asset);
		GlobalFontSettingsManager.LoadSettings();

		GlobalFontSettings settings = GlobalFontSettingsManager.Settings;
		Assert.NotNull(settings);
		// These values come from the copied asset and from the extension methods that read it.
		Assert.Equal(NGUIText.ParseColor("FFE4A3"), TextColor.Cream.GetColor());
		Assert.Equal(Color.white, TextColor.Default.GetColor());
		// LightGreen is halfway between white and green.
		Assert.Equal(Color.Lerp(Color.white, Color.green, 0.5f), TextColor.LightGreen.GetColor());
		Assert.Equal("8000FF", TextColor.Purple.GetColorEncoded());
		// An unknown enum value falls back to DefaultTextColor.
		Assert.Equal(settings.DefaultTextColor, settings.GetTextColor((TextColor)999));
		Assert.Null(SotAFont.Runic.GetFont());
		Font font = new Font("Fancy");
		Set(settings, "Fonts_Fancy", font);
		// Fancy is read from the Fonts_Fancy field, so writing that field by reflection changes
		// what the extension returns.
		Assert.Same(font, SotAFont.Fancy.GetFont());
		// An unknown font value gives null.
		Assert.Null(settings.Font_GetFont((SotAFont)999));

		// Without the asset the extensions fall back to white and no font.
		File.Delete(asset);
		GlobalFontSettingsManager.LoadSettings();
		Assert.Null(GlobalFontSettingsManager.Settings);
		Assert.Equal(Color.white, TextColor.Red.GetColor());
		Assert.Null(SotAFont.Fancy.GetFont());
	}

	[Fact]
	public void AnchorAndRectControllers_UpdateOnEnableOrOnceOnStart()
	{
		GameObject target = Make("Target");
		target.transform.position = new Vector3(5, 6, 0);
		UIAnchor anchor = Make("Anchor").AddComponent<UIAnchor>();
		anchor.container = target;
		anchor.pixelOffset = new Vector2(1, 2);
		UISprite rect = Make("Rect").AddComponent<UISprite>();
		rect.SetAnchor(target.transform);
		GameObject go = Make("Controllers");
		go.SetActive(false);
		UIAnchorController anchors = go.AddComponent<UIAnchorController>();
		Set(anchors, "m_update", UIAnchorController.TimeToUpdate.OnEnable);
		// Both lists contain a null entry, which the controllers skip.
		Set(anchors, "m_anchors", new[] { null, anchor });
		UIRectController rects = go.AddComponent<UIRectController>();
		Set(rects, "m_update", UIRectController.TimeToUpdate.OnStart);
		Set(rects, "m_rects", new UIRect[] { rect, null });

		go.SetActive(true);
		// OnEnable mode positions the anchor on activation: target (5,6) plus offset (1,2) gives
		// (6,8). The rect waits for Start, which runs on the next frame.
		Assert.Equal(new Vector3(6, 8, 0), anchor.transform.position);
		Assert.Equal(Vector3.zero, rect.transform.position);
		Player.RunFrame();
		Assert.Equal(new Vector3(5, 6, 0), rect.transform.position);

		target.transform.position = new Vector3(1, 1, 0);
		go.SetActive(false);
		go.SetActive(true);
		Player.RunFrame();
		Assert.Equal(new Vector3(2, 3, 0), anchor.transform.position);
		// Moving the target to (1,1) and reactivating moves the anchor to (2,3). OnStart mode does
		// not run again, so the rect stays at (5,6).
		Assert.Equal(new Vector3(5, 6, 0), rect.transform.position);
	}

	[Fact]
	public void LocalizedLabelTextureAndBuildLabel_FillTheirWidgets()
	{
		string code = LanguageManager.GetLanguageCode(LanguageManager.Instance.Language);
		string folder = Path.Combine(Application.dataPath, "Resources", "Localization", code);
		// The folder is named by the current language's code, where the localized texture is
		// looked up.
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(Path.Combine(folder, "logo.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });

		GameObject go = Make("Localized");
		go.SetActive(false);
		UILabel label = go.AddComponent<UILabel>();
		UIInput input = go.AddComponent<UIInput>();
		UITexture texture = go.AddComponent<UITexture>();
		UITexture missing = Make("Missing").AddComponent<UITexture>();
		missing.mainTexture = new Texture2D(1, 1);
		SerializedLocString text = new SerializedLocString("Options");
		LocalizedLabel localizedLabel = go.AddComponent<LocalizedLabel>();
		Set(localizedLabel, "m_label", label);
		Set(localizedLabel, "m_input", input);
		Set(localizedLabel, "m_text", text);
		LocalizedTexture localizedTexture = go.AddComponent<LocalizedTexture>();
		Set(localizedTexture, "m_texture", texture);
		// The file was written as logo.png while the component is given logo.jpg, and the test
		// still expects a texture.
		Set(localizedTexture, "m_textureFileName", "logo.jpg");
		LocalizedTexture missingTexture = go.AddComponent<LocalizedTexture>();
		Set(missingTexture, "m_texture", missing);
		// For a name with no file, the widget's existing texture is cleared.
		Set(missingTexture, "m_textureFileName", "nothing");
		UILabel build = Make("Build", go).AddComponent<UILabel>();
		UILabel hidden = Make("Hidden", go).AddComponent<UILabel>();
		hidden.text = "old";
		BuildLabelUI shownUI = Make("BuildUI", go).AddComponent<BuildLabelUI>();
		Set(shownUI, "buildLabel", build);
		Set(shownUI, "alwaysShow", true);
		// This second BuildLabelUI leaves alwaysShow unset, so its label's old text is cleared to
		// null.
		Set(Make("HiddenUI", go).AddComponent<BuildLabelUI>(), "buildLabel", hidden);
		go.SetActive(true);
		Player.RunFrame();

		Assert.Equal(text.LocalizedText, label.text);
		// The same localized text fills both the label and the input's default text.
		Assert.Equal(text.LocalizedText, input.defaultText);
		Assert.NotNull(texture.mainTexture);
		Assert.Null(missing.mainTexture);
		Assert.Equal(GameVersion.GetFullVersionString(), build.text);
		Assert.Null(hidden.text);
	}

	[Fact]
	public void LauncherScene_OptionsOpenWithStoredValuesAndCloseBackToThePatchPanels()
	{
		// Names the executable after the patcher, read from the private constant of
		// PatchClientGUI.
		string patcherName = (string)typeof(PatchClientGUI).GetField("kPatcherName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Player.ExecutablePath = Path.Combine(m_folder, patcherName + ".exe");
		Directory.CreateDirectory(Application.dataPath);

		LauncherScene scene = LauncherScene.Build();
		DialogUI options = scene.Find("OptionsDialog").GetComponent<DialogUI>();
		DialogUI patchInfo = scene.Find("PatchInfoDialog").GetComponent<DialogUI>();
		// Pumps one second of frames so start-up settles; the options dialog must still be hidden.
		Player.RunUntil(() => false, 1);
		Assert.False(options.Visible);

		// Execute returns null on success and a message otherwise, as the last assert shows.
		Assert.Null(ConsoleInput.Execute(scene, "click OptionsButton"));
		Assert.True(Player.RunUntil(() => options.FullyVisible && !patchInfo.Visible, 5));
		PatchClientPreferences preferences = new PatchClientPreferences();
		// The scene is rendered as text, and each row is checked against a fresh
		// PatchClientPreferences with default values.
		string screen = TextRenderer.Render(scene.Root);
		Assert.Contains("[OptionsDialog]", screen);
		Assert.DoesNotContain("[PatchInfoDialog]", screen);
		Assert.Contains("MaxUploadInput: \"" + preferences.MaxUploadSpeed + "\"", screen);
		Assert.Contains("P2pListenPortInput: \"" + preferences.P2PListenPort + "\"", screen);
		Assert.Contains("EnableP2PCheckbox: " + (preferences.UseBitTorrent ? "[x]" : "[ ]"), screen);
		// The borderless window checkbox is shown unchecked and disabled.
		Assert.Contains("EnableBorderlessWindowModeCheckbox: [ ] (disabled)", screen);

		Assert.Null(ConsoleInput.Execute(scene, "click OptionsCloseButton"));
		Assert.True(Player.RunUntil(() => !options.Visible && patchInfo.FullyVisible, 5));
		screen = TextRenderer.Render(scene.Root);
		Assert.Contains("[PatchInfoDialog]", screen);
		Assert.Contains("[UpgradeAndAddonDialog]", screen);
		Assert.DoesNotContain("[OptionsDialog]", screen);
		// Once closed, the button is no longer on screen, so a second click reports that instead
		// of acting.
		Assert.Equal("OptionsCloseButton is not on screen.", ConsoleInput.Execute(scene, "click OptionsCloseButton"));
	}
}
