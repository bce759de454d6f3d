// Stand-in for TextMesh Pro (TMPro): a text component and font assets that hold the values set on
// them. Nothing is rendered.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles
    {
        Bold
    }

    public enum TextAlignmentOptions
    {
        Left,
        Center,
        MidlineLeft
    }

    public enum TextOverflowModes
    {
        Truncate
    }

    public class TMP_FontAsset : Object
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();

        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            return new TMP_FontAsset { name = font.name + " SDF" };
        }
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    /// <summary>
    /// Plain fields here; TextMesh Pro's text and font are properties whose setters mark the mesh
    /// for rebuild.
    /// </summary>
    public class TextMeshProUGUI : Graphic
    {
        public string text;
        public TMP_FontAsset font;
        public float fontSize;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping;
        public TextOverflowModes overflowMode;
    }
}
