using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;

using Quavolia.Common.LocStringFormatting;
using ShroudDatabase;

using UnityEngine;

using Object = UnityEngine.Object;

/*
 This class has four parts:
 * LanguageManager static part -- All static members and methods.
 * LanguageManager instance part -- All instance members and methods.
 * ScriptLocalizationDatabase -- loading and parsion of Scripts Xml file.
 * SerializedAssetLocalizationDatabase -- loading and parsion of Assets Xml file.
 
 Note: The above items are addressed in regions.
 */

/// <summary>
/// Singleton class to manage localized text.
/// </summary>
public class LanguageManager
{
    #region LanguageManager static part

    private static LanguageManager m_instance;

    /// <summary>
    /// Static instance of the Singleton
    /// </summary>
    public static LanguageManager Instance
    {
        get
        {
            // Creating the instance lazily loads resources once. Outside play mode the constructor
            // has loaded them already, and LoadResources throws if the databases already exist.
            if (m_instance == null)
            {
                m_instance = new LanguageManager();
                if (Application.isPlaying)
                    m_instance.LoadResources();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Resource directory (container) name.
    /// </summary>
    public const string kResourceOverrideDirectory = "LocOverrides";

    /// <summary>
    /// Default directory for Xml files.
    /// </summary>
    private const string kResourceDirectory = "Localization";

    /// <summary>
    /// Default Language = English.
    /// </summary>
    public const Language kDefaultLanguage = Language.English;

    /// <summary>
    /// Default partner is none.
    /// </summary>
    public const ShroudDatabase.ExternalPartner kDefaultPartner = ShroudDatabase.ExternalPartner.None;

    /// <summary>
    /// Determines which (system) language we should use as default.
    /// </summary>
    [DllImport("KERNEL32.DLL")]
    private static extern int GetSystemDefaultLCID(); /* https://msdn.microsoft.com/en-us/library/windows/desktop/dd318110%28v=vs.85%29.aspx */

    public static readonly Language _SystemLanguage;
    public static readonly CultureInfo _SystemLanguageCulture;
    /// <summary>
    /// Reinitialize the CultureInfo.CurrentCulture to the system culture
    /// </summary>
    static LanguageManager()
    {
        try
        {
            // Defaults are set first so a failure partway through leaves English and the thread's
            // current culture in place.
            _SystemLanguage = Language.English;
            _SystemLanguageCulture = Thread.CurrentThread.CurrentCulture;

            string SystemLanguageName = Application.systemLanguage.ToString();

            // Only Unity system-language names that match a Language member name exactly are used;
            // anything else stays English.
            if (Enum.IsDefined(typeof(Language), SystemLanguageName)) //english is default
            {
                _SystemLanguage = (Language)Enum.Parse(typeof(Language), SystemLanguageName); /* leave this cast */
            }

            // This value is overwritten by the LCID lookup two lines down. It stays only if
            // GetSystemDefaultLCID or that lookup throws.
            _SystemLanguageCulture = CultureInfo.GetCultureInfo(GetLanguageCodeEx(_SystemLanguage));

            // GetSystemDefaultLCID is a KERNEL32 call, so on platforms without it this throws and
            // the catch keeps the earlier culture.
            int lcid = GetSystemDefaultLCID();
            _SystemLanguageCulture = CultureInfo.GetCultureInfo(lcid);
            Thread.CurrentThread.CurrentCulture = _SystemLanguageCulture;
        }
        catch (Exception ex) //catch any exception because we're doing this in a static constructor
        {
            // An exception that escapes a static constructor would make the type unusable, so it
            // is logged and swallowed here.
            PortDebug.LogException(ex);
        }
    }
    #endregion

    #region LanguageManager instance part

    /// <summary>
    /// Reads the saved language and partner from disk on every construction.
    /// </summary>
    public LanguageManager()
        : this(LanguageFile.ReadLanguageFromFile(), PartnerFile.ReadPartnerFromFile())
    { }

    private readonly Dictionary<ExternalPartner, Dictionary<PartnerConfigurableLinks, string>> m_configurableURLs = new Dictionary<ExternalPartner, Dictionary<PartnerConfigurableLinks, string>>();

    /// <summary>
    /// Construct the LanguageManager
    /// </summary>
    public LanguageManager(Language StartingLanguage, ExternalPartner StartingPartner)
    {
        m_language = StartingLanguage;

        // Language.None, which ReadLanguageFromFile returns on a parse failure, falls back to
        // English.
        if (m_language == Language.None)
            m_language = Language.English;

        m_externalPartner = StartingPartner;

        // Culture for formatting localized text comes from the chosen language, for example German
        // gives "de-DE". It is kept separate from the thread culture.
        m_cultureForLocalizedText = CultureInfo.GetCultureInfo(GetLanguageCodeEx(m_language));

        PortDebug.LogFormat("LanguageManager, Language={0}, Culture={1}, SystemCulture={2}, Partner={3}", m_language, m_cultureForLocalizedText.Name, CultureInfo.CurrentCulture.Name, m_externalPartner);

        // Outside play mode nothing reaches Instance's load call, so resources load here. In play
        // mode Instance loads them instead, and loading twice would throw.
        if (!Application.isPlaying) //While running in the editor, always load on contruction
            LoadResources();
    }

    private Language m_language = Language.English;

    public ExternalPartner ExternalPartner { get { return m_externalPartner; } }

    public CultureInfo CultureForLocalizedText { get { return m_cultureForLocalizedText; } }

    public Language Language { get { return m_language; } }

    #endregion

    #region ScriptLocalizationDatabase

    /// <summary>
    /// Maps script strings to their localized text by id.
    /// </summary>
    private class ScriptLocalizationDatabase
    {
        #region Constants

        /// <summary>
        /// Document Name, will be used to construct a Path. <seealso cref="LoadDocument"/>
        /// </summary>
        private const string kDocumentName = "Scripts";

        #endregion

        #region Constructors

        /// <summary>
        /// Load and construct the <see cref="Dictionary{LocId, string}"/>.
        /// </summary>
        public ScriptLocalizationDatabase(Language language)
        {
            // English is the source language, so no dictionary is built and every lookup returns
            // the original text.
            if (language != Language.English)
            {
                m_localizedText = new Dictionary<LocId, string>();

                var document = LoadDocument(language, kDocumentName);
                // A missing resource leaves an empty dictionary, so every lookup falls back to the
                // untranslated text.
                if (document != null)
                    ReadXmlDocument(document.text, "loc", "record", delegate(XmlNode node)
                    {
                        // A record without an Id attribute gets a null id, which equals
                        // LocId.Empty and can never be looked up.
                        var id = new LocId(GetAttributeValue(node.Attributes["Id"]));
                        var text = GetElementValue(node.SelectSingleNode("Text"));

                        // The first record with a given id wins; later duplicates are logged and
                        // skipped.
                        if (m_localizedText.ContainsKey(id))
                        {
                            PortDebug.LogErrorFormat("Duplicate Id in Scripts document {0}: {1}", language, id);
                            return;
                        }

                        // Empty translations are not stored, so they fall back to the source text.
                        if (!string.IsNullOrEmpty(text))
                        {
                            m_localizedText.Add(id, text);
                        }
                    });
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Localized text by id.
        /// </summary>
        /// This dictionary is null for English.
        private readonly Dictionary<LocId, string> m_localizedText;

        #endregion

        #region Methods

        public string GetLocalizedText(LocString locString)
        {
            // Strings without an id are never translated.
            if (m_localizedText == null || locString.LocId == LocId.Empty)
                return locString.Text;

            string localizedText;
            if (m_localizedText.TryGetValue(locString.LocId, out localizedText))
                return localizedText;
            else
                return locString.Text;
        }

        #endregion
    }

    #endregion

    #region SerializedAssetLocalizationDatabase

    /// <summary>
    /// Maps serialized asset strings localized with the asset bundle language package.
    /// </summary>
    private class SerializedAssetLocalizationDatabase
    {
        #region Constants

        /// <summary>
        /// Document Name, will be used to construct a Path. <seealso cref="LoadDocument"/>
        /// </summary>
        private const string kDocumentName = "Assets";

        #endregion

        #region Constructors

        /// <summary>
        /// Load and construct the <see cref="Dictionary{LocId, string}"/>.
        /// </summary>
        public SerializedAssetLocalizationDatabase(Language language)
        {
            // Follows the same rules as the script database: no dictionary for English, first
            // duplicate wins, empty text is skipped.
            if (language != Language.English)
            {
                m_localizedText = new Dictionary<LocId, LocValue>();

                var document = LoadDocument(language, kDocumentName);
                if (document != null)
                    ReadXmlDocument(document.text, "loc", "record", delegate(XmlNode node)
                    {
                        var id = new LocId(GetAttributeValue(node.Attributes["Id"]));
                        var text = GetElementValue(node.SelectSingleNode("Text"));

                        if (m_localizedText.ContainsKey(id))
                        {
                            PortDebug.LogErrorFormat("Duplicate Id in Assets document {0}: {1}", language, id);
                            return;
                        }

                        if (!string.IsNullOrEmpty(text))
                        {
                            m_localizedText.Add(id, new LocValue() { Text = text});
                        }
                    });
            }
        }

        #endregion

        /// <summary>
        /// Just a structure for expandability.
        /// </summary>
        public struct LocValue
        {
            public string Text;
        }
         
        #region Members

        /// <summary>
        /// Localized values by id.
        /// </summary>
        /// This dictionary is null for English.
        private readonly Dictionary<LocId, LocValue> m_localizedText;

        #endregion

        #region Methods

        /// <summary>
        /// Looks up the localized value for the id of locString.
        /// </summary>
        /// <returns>True if a localized value was found.</returns>
        public bool GetLocalizedText(ISerializedLocString locString, out LocValue Value)
        {
            if (locString == null)
            {
                Value = new LocValue();
                return false;
            }

            // A false return here means the caller uses the unlocalized text. Value is the default
            // here, with Text null.
            if (m_localizedText == null || locString.Id == LocId.Empty)
            {
                Value = new LocValue();
                return false;
            }

            return m_localizedText.TryGetValue(locString.Id, out Value);
        }

        #endregion
    }
    #endregion

    #region LanguageFile & PartnerFile

    /// <summary>
    /// Stores the chosen language in a shared text file as the enum member name.
    /// </summary>
    private static class LanguageFile
    {
        private const string kFileName = "Language.txt";
        private static readonly string kFilePath = Path.Combine(PatchClientGUI.GetSharedFileDirectory(), kFileName);

        public static Language ReadLanguageFromFile()
        {
            try
            {
                // With no file, the system language is used. A file that does not parse yields
                // None, which the constructor turns into English.
                return (File.Exists(kFilePath)) ? (Language)Enum.Parse(typeof(Language), File.ReadAllText(kFilePath)) : LanguageManager._SystemLanguage;
            }
            catch (Exception ex)
            {
                PortDebug.LogException(ex);
                return Language.None;
            }
        }

        public static void WriteLanguageToFile(Language language)
        {
            try
            {
                // Saving None deletes the file, so the next start falls back to the system
                // language.
                if (language == Language.None)
                {
                    if (File.Exists(kFilePath))
                        File.Delete(kFilePath);
                }
                else
                {
                    // Only the file changes; the running instance keeps its language and loaded
                    // strings.
                    File.WriteAllText(kFilePath, language.ToString());
                }
            }
            catch (Exception ex)
            {
                PortDebug.LogException(ex);
            }
        }
    }

    private static class PartnerFile
    {
        private const string kFileName = "Partner.txt";
        private static readonly string kFilePath = Path.Combine(PatchClientGUI.GetSharedFileDirectory(), kFileName);

        public static ExternalPartner ReadPartnerFromFile()
        {
            try
            {
                // Unparseable content is logged and treated as no partner.
                return (File.Exists(kFilePath)) ? (ExternalPartner)Enum.Parse(typeof(ExternalPartner), File.ReadAllText(kFilePath)) : ExternalPartner.None;
            }
            catch (Exception ex)
            {
                PortDebug.LogException(ex);
                return ExternalPartner.None;
            }
        }

        public static void WritePartnerToFile(ExternalPartner externalPartner)
        {
            try
            {
                // Saving None deletes the file rather than writing "None".
                if (externalPartner == ExternalPartner.None)
                {
                    if (File.Exists(kFilePath))
                        File.Delete(kFilePath);
                }
                else
                {
                    File.WriteAllText(kFilePath, externalPartner.ToString());
                }
            }
            catch (Exception ex)
            {
                PortDebug.LogException(ex);
            }
        }
    }
    #endregion

    #region LanguageCode Conversion

    /// <summary>
    /// Returns a <c>string</c> ISO 639-1 two-letter lowercase culture code associated with a <paramref name="language"/> ONLY.
    /// (DEPRECATED) Use GetLanguageCodeEx to get a LCID. Or create a custom <see cref="CultureInfo"/>
    /// </summary>
    /// <param name="language">The language to convert to a code.</param>
    /// <returns>The ISO 639-1 two letter lowercase code associated w/ the language. "en" is default.</returns>
    public static string GetLanguageCode(Language language)
    {
        // Test shares English's "en" code, and any unlisted value also maps to "en".
        switch( language )
        {
            case Language.Test:
                return "en";
            case Language.English:
                return "en";
            case Language.German:
                return "de";
            case Language.French:
                return "fr";
            case Language.Spanish:
                return "es";
            case Language.Italian:
                return "it";
            case Language.Portuguese:
                return "pt";
            case Language.Russian:
                return "ru";
        }
        return "en";
    }

    /// <summary>
    /// Returns a <c>string</c> culture code made of the ISO 639-1 two-letter lowercase language code and the ISO 3166-1 two-letter uppercase region code associated with a <paramref name="language"/>.
    /// </summary>
    /// <param name="language">The language to convert to a code.</param>
    /// <returns>The culture code associated w/ the language. "en-US" is default.</returns>
    public static string GetLanguageCodeEx(Language language)
    {
        switch (language)
        {
            case Language.Test:
                return "en-US";
            case Language.English:
                return "en-US";
            case Language.German:
                return "de-DE";
            case Language.French:
                return "fr-FR";
            case Language.Spanish:
                return "es-ES";
            case Language.Italian:
                return "it-IT";
            case Language.Portuguese:
                // Portuguese maps to the Brazilian culture, not "pt-PT".
                return "pt-BR";
            case Language.Russian:
                return "ru-RU";
        }
        return "en-US";
    }
    #endregion

    #region LanguageDirectory
    /// <summary>
    /// Returns the appropriate language directory name given a language. 
    /// For example, given <c>Language.Test</c> this will return "test"
    /// While given <c>Language.German</c> it will return "de"
    /// </summary>
    /// This is the abbreviated culture reference in 2 letters
    private static string GetLanguageDirectory(Language language)
    {
        // Test gets its own "test" folder even though its language code is "en".
        return (language == Language.Test) ? "test" : GetLanguageCode(language);
    }
    #endregion

    #region LoadResources

    /// <summary>
    /// This just Initializes the Language Database
    /// </summary>
    public void LoadResources()
    {
        // Resources may be loaded only once per instance. Changing language requires a new
        // instance.
        if (m_scriptsDatabase != null)
            throw new InvalidOperationException("Already loaded resources!");

        m_scriptsDatabase = new ScriptLocalizationDatabase(m_language);
        m_assetsDatabase = new SerializedAssetLocalizationDatabase(m_language);
    }
    #endregion

    #region GetLocalizedText

    private ScriptLocalizationDatabase m_scriptsDatabase;
    private SerializedAssetLocalizationDatabase m_assetsDatabase;

    private ExternalPartner m_externalPartner;

    private CultureInfo m_cultureForLocalizedText;

    /// <summary>
    /// Throws NullReferenceException if the resources were never loaded.
    /// </summary>
    public string GetLocalizedText(LocString locString)
    {
        return m_scriptsDatabase.GetLocalizedText(locString);
    }

    public string GetLocalizedText(ISerializedLocString locString)
    {
        // A null or empty source returns null, not an empty string.
        if (locString == null || string.IsNullOrEmpty(locString.UnlocalizedText))
            return null;

        // An entry with no id, or one marked FieldNotUsed, shows as "?text?" so it stands out in
        // game.
        if (locString.Id == LocId.Empty || locString.LocMode == SerializedLocString.Mode.FieldNotUsed)
            return string.Format("?{0}?", locString.UnlocalizedText);

        if (locString.LocMode == SerializedLocString.Mode.DoNotLocalize)
            return locString.UnlocalizedText;

        SerializedAssetLocalizationDatabase.LocValue localizedValue;
        // When no translation is found, the source text is shown. The database for English always
        // returns false here.
        if (!m_assetsDatabase.GetLocalizedText(locString, out localizedValue))
            return locString.UnlocalizedText ?? string.Empty;

        return localizedValue.Text ?? string.Empty;
    }
    #endregion

    #region SetLanguage

    /// <summary>
    /// Only persists the choice; it takes effect on the next construction, for example after a
    /// restart.
    /// </summary>
    public void SetLanguage(Language language)
    {
        LanguageFile.WriteLanguageToFile(language);
    }
    #endregion

    #region SetExternalPartner

    public void SetExternalPartner(ExternalPartner partner)
    {
        // Writes only on a change, so setting the same partner again does not touch the file.
        if (partner != m_externalPartner)
        {
            m_externalPartner = partner;
            PartnerFile.WritePartnerToFile(partner);
        }
    }

    #endregion

    #region LoadDocument

    private static TextAsset LoadDocument(Language language, string documentName)
    {
        // English paths have no ".xml" suffix, for example "Localization/en/Scripts" against
        // "Localization/de/Scripts.xml". English never calls this, because both databases skip
        // loading for it.
        string documentPath = string.Format("{0}/{1}/{2}{3}", kResourceDirectory, GetLanguageDirectory(language), documentName, language == Language.English ? string.Empty : ".xml");
        return Resources.Load<TextAsset>(documentPath);
    }
    #endregion

    #region ReadXmlDocument

    /// <summary>
    /// Reads an Xml file and calls a nodeHandler for every element of specified elemName in rootNodeName.
    /// </summary>
    /// <param name="document">The Xml document as a string</param>
    /// <param name="rootNodeName">Name of the root node element</param>
    /// <param name="elemName">Name of the element/branches of root element</param>
    /// <param name="nodeHandler">The Action that will be called for each elem</param>
    private static void ReadXmlDocument(string document, string rootNodeName, string elemName, Action<XmlNode> nodeHandler)
    {
        XmlDocument xml = new XmlDocument();
        // Without a resolver, external entities and DTDs are not fetched while parsing.
        xml.XmlResolver = null;
        // Malformed XML or a missing root throws to the caller. Only handler exceptions are caught
        // below.
        xml.LoadXml(document);

        XmlNode root = xml.SelectSingleNode(rootNodeName);
        if (root == null)
            throw new InvalidOperationException("Xml root element not found: " + rootNodeName);

        var nodeList = root.SelectNodes(elemName);
        // An exception from one record stops the loop, so records after it are not loaded, but the
        // ones already added stay.
        try
        {
            for (int i = 0; i < nodeList.Count; i++)
            {
                var node = nodeList[i];
                nodeHandler(node);
            }
        }
        catch (Exception ex)
        {
            PortDebug.LogErrorFormat(
                "ReadXmlDocument({0}/{1}) encountered an exception: {2}\n{3}",
                rootNodeName, elemName,
                ex.Message, ex.StackTrace);
        }
    }

    private static string GetAttributeValue(XmlAttribute attrib)
    {
        return attrib != null ? attrib.Value : null;
    }

    private static string GetElementValue(XmlNode node)
    {
        return node != null ? node.InnerText : null;
    }
    #endregion

    #region IGender

    /// <summary>
    /// A gender source that always reports gender 0 and singular.
    /// </summary>
    private class UniSexGender : IGender
    {
        public int Gender { get { return 0; } }
        public bool Plural { get { return false; } }
    }
    #endregion
}
