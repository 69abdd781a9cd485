/*
 * Serializable font, size, style and glyph string the preloader requests into the font texture.
 */
using UnityEngine;

[System.Serializable]
public class CacheFont {
	public string fontGroup;
	public Font font;
	public int size;
	public FontStyle style;
	public string glyphs = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!@#$%^&*()-_+=~`[]{}|\\:;\"'<>,.?/ ";
}
