/// <summary>
/// Compile-time constants shared across the game: resource paths for prefabs, textures, materials
/// and audio, names of scene objects, tag strings, timing values, float tolerances, directory
/// names, audio priorities, emote keys and knowledge flag keys. Every member is a const or lives in
/// a nested static class, so nothing here holds state. C# inlines const values into each caller at
/// compile time, so code built against an earlier value keeps that value until it is rebuilt.
/// </summary>
public class Constants
{
    public const string kAssetAnimationMoonGlow = "Misc/Animation/MoonGlow";
    public const string kAssetPrefabFieldDressing = "Prefabs/ResourceNode_FieldDressing";
    /// <summary>
    /// The two character prefab paths begin with "Assets/" and end in ".prefab". The other asset
    /// paths in this block are relative and carry no extension, so a new path should take the same
    /// form as whichever group its loader reads.
    /// </summary>
    public const string kAssetPrefabCharacterMale = "Assets/Data/PlayerCharacters/PlayerCharacterMale.prefab";
    public const string kAssetPrefabCharacterFemale = "Assets/Data/PlayerCharacters/PlayerCharacterFemale.prefab";
    public const string kAssetPrefabOverworldPartyMemberIndicator = "Misc/Overworld/OverworldPartyMember";
    public const string kAssetPrefabCombatEffectAreas = "Prefabs/CombatEffectAreas";
    public const string kAssetPrefabSoulEffects = "Prefabs/SoulEffects";
    public const string kAssetPrefabMovementFields = "Prefabs/MovementFields";
    public const string kAssetPrefabWeaponShells = "Prefabs/WeaponShells";
    public const string kAssetPrefabInstrumentAudioSources = "Prefabs/InstrumentAudioSources";
    public const string kAssetPrefabDeathLocations = "Prefabs/DeathLocations";
    public const string kAssetPrefabLevelUp = "FX/LevelUpFX";
    public const string kAssetPrefabLensFlareHelper = "Prefabs/LensFlareHelper";
    public const string kAssetPrefabWeaponTrail = "Prefabs/WeaponTrail";
    public const string kAssetPrefabAlwaysRender = "Prefabs/AlwaysRenderObject";
    public const string kAssetTextureDissolveMask = "Misc/Textures/DissolveMask";
    public const string kAssetTextureSparkleMap = "Misc/Textures/SparkleMap";
    public const string kAssetMaterialStealthLocal = "Misc/Materials/LocalStealth";
    public const string kAssetMaterialStealthRemote = "Misc/Materials/RemoteStealth";
    public const string kAssetMaterialDefaultSkybox = "Misc/Materials/DefaultSkybox";
    public const string kAssetMaterialDeathLocation = "Misc/Materials/DeathLocation";
    public const string kAssetMaterialMoonCore = "Misc/Materials/port_shatteredmoon";
    public const string kAssetMaterialMoonDebris = "Misc/Materials/port_shatteredmoon_debris";
    public const string kAssetMaterialAstrolabeMaterial = "Misc/Materials/port_atmosphere_astrolabe";
    public const string kAssetEmoteData = "Misc/EmoteData/GlobalEmoteData";
    public const string kAssetPrefabRansomLocation = "Prefabs/RansomLocations";
    public const string kAssetMaterialRansomLocationMatOne = "Misc/Materials/RansomLocationMatOne";
    public const string kAssetMaterialRansomLocationMatTwo = "Misc/Materials/RansomLocationMatTwo";
    public const string kAssetInstrumentSoundBankDefault = "Misc/Audio/InstrumentSoundBanks/Voice";
    public const string kAssetPrefabMeteor = "Prefabs/VFX/Meteor";
    public const string kAssetPrefabPersonalRadio = "Misc/Audio/Prefabs/PortableRadio";
    public const string kAssetPrefabGlobalMusicStack = "Misc/Audio/Prefabs/GlobalMusicStack";
    public const string kAssetAudioClipDeathMusic = "Music/Shooter/sota-shooter-in_death";

    /// <summary>
    /// Plain object names rather than asset paths. They are separate strings from the prefab paths
    /// above, so renaming a prefab path leaves these unchanged.
    /// </summary>
    public const string kGameObjectNameCombatEffectAreas = "CombatEffectsAreas";
    public const string kGameObjectNameSoulEffects = "SoulEffects";
    public const string kGameObjectNameInstrumentAudioSources = "InstrumentAudioSources";
    public const string kGameObjectNameDeathLocations = "DeathLocations";
    public const string kGameObjectNameRansomLocations = "RansomLocations";
    public const string kGameObjectNameDefaultSpawnLocation = "PlayerSpawnLocation";
    public const string kGameObjectNameCombatHitEffect = "CombatHitEffect";
    public const string kGameObjectNameRuneParticleEffect = "RuneParticleEffect";
    public const string kGameObjectNameMovementFields = "MovementFields";
    public const string kGameObjectNameWeaponShells = "WeaponShells";

    /// <summary>
    /// Tag strings, kept in their own nested class apart from the asset and object names.
    /// </summary>
    public static class Tags
    {
        public const string kPaperDoll = "PaperDoll";
        public const string kIgnorePlotCollision = "IgnorePlotCollision";
    }

    public const float kPrefabLoadTimeout = 5f;

    /// <summary>
    /// Tolerance for float comparisons. The constant after it is one minus this value written as a
    /// literal (1 - 0.0001 = 0.9999), so a change to one needs a matching change to the other.
    /// </summary>
    public const float kFloatEpsilon = 0.0001f;
    public const float kFloatOneMinusEpsilon = 0.9999f;

    /// <summary>
    /// These two directory strings end in '/', so a file name can be appended to them directly. The
    /// directory names further down have no trailing separator.
    /// </summary>
    public const string kInstrumentSongDirectory = "Data/Songs/";
    public const string kAssetDataInnateAbilitiesDirectory = "FX/InnateEffects/";

    public const string kWaxCylindersDirectory = "WaxCylinders";
    public const string ResistenceName = "*";

    public const string kSheetMusicDirectoryName = "Sheet Music";

    // PhotoCamera settings
    public const float kPhotoCameraFadeIntoLength = 0.3f;
    /// <summary>
    /// The flash-in and flash-out lengths add up to 0.4, against 0.3 for the fade.
    /// </summary>
    public const float kPhotoCameraFlashIntoLength = 0.1f;
    public const float kPhotoCameraFlashOutLength = 0.3f;

    // Audio priority constants
    public const int kDefaultAudioPriority = 128;
    /// <summary>
    /// On this scale a smaller number means a higher priority: 0 is named high and 128 is named
    /// default.
    /// </summary>
    public const int kHighAudioPriority = 0;

    // Emotes
    public const string kEmoteReadBook = "readbook";
    /// <summary>
    /// Emote keys are lowercase strings.
    /// </summary>
    public const string kEmoteReadPaper = "readpaper";

    /// <summary>
    /// Each knowledge flag key carries the "g_" prefix.
    /// </summary>
    public const string kKnowledge_UseFreeAttackFlag = "g_freeattackreward";
    public const string kKnowledge_DeckBuildingFlag = "g_deckbuildingreward";
    public const string kKnowledge_UtilityBarFlag = "g_utilitybarreward";
}
