/*
 * On Awake, loads a texture from Resources under a per-language folder and assigns it to a UI
 * texture. When the current language has no such texture, it falls back to the English folder. If
 * neither exists, it logs an error and assigns null.
 */
using UnityEngine;

public class LocalizedTexture : MonoBehaviour
{
	private const string kAssetPathFormat = "Localization/{0}/{1}";

	[SerializeField] private UITexture m_texture;
	[SerializeField] private string m_textureFileName;

	private static void GetPathParts(string inPath, out string outPath, out string outExt)
	{
		if (inPath == null)
		{
			outPath = null;
			outExt = null;
		}
		else
		{
			// Splits at the last dot: "flag.jpg" gives "flag" and ".jpg", while "flag" with no dot
			// gives "flag" and ".png".
			int dotIndex = inPath.LastIndexOf('.');
			if (dotIndex >= 0)
			{
				outPath = inPath.Substring(0, dotIndex);
				outExt = inPath.Substring(dotIndex);
			}
			else
			{
				outPath = inPath;
				outExt = ".png";
			}
		}
	}

	void Awake()
	{
		if (m_texture != null)
		{
			string languageCode = LanguageManager.GetLanguageCode(LanguageManager.Instance.Language);
			string textureNameWithoutExt;
			string ext;
			GetPathParts(m_textureFileName, out textureNameWithoutExt, out ext);
			// Resources paths take no extension, so only the stripped name is formatted in;
			// "flag.jpg" becomes Localization/<code>/flag.
			string assetPath = string.Format(kAssetPathFormat, languageCode, textureNameWithoutExt);
			Texture tex = Resources.Load<Texture>(assetPath);
			if (tex == null && LanguageManager.Instance.Language != Language.English)
			{
				languageCode = LanguageManager.GetLanguageCode(Language.English);
				assetPath = string.Format(kAssetPathFormat, languageCode, textureNameWithoutExt);
				tex = Resources.Load<Texture>(assetPath);
			}
			if (tex == null)
			{
				PortDebug.LogErrorFormat("LocalizedTexture: Texture({0}) not found.", m_textureFileName);
			}
			m_texture.mainTexture = tex;
		}
	}
}
