/*
 * Wraps a Font that LanguageClient applies to its Text.
 */
using UnityEngine;

// 风格
public class Style 
{
    public Style(Font font)
    {
        mFont = font;
    }

    public Font mFont;
}
