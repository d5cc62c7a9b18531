/*
 * Holds one language's name and two string-keyed tables, styles and display strings, filled
 * through the Add methods and read by key. LanguageServer forwards its lookups to whichever
 * instance is current.
 */
using System.Collections.Generic;
using UnityEngine;

// 多语言
public abstract class Language
{
	private string mName;
	private Dictionary<string, Style> mStyles = new Dictionary<string, Style>();
	private Dictionary<string, string> mStrings = new Dictionary<string, string>();

	protected Language()
	{
	}

	// 得到语言名字。
	public string GetName()
	{
		return mName;
	}

	// 设置语言名字。
	public void SetName(string languageName)
	{
		mName = languageName;
	}

	// 得到风格。
	public Style GetStyle(string key)
	{
		if (key == null)
			return null;
		
		Style value = null;
		mStyles.TryGetValue(key, out value);
		return value;
	}

	// 得到字符串。
	public string GetString(string key)
	{
		if (key == null)
			return null;
		
		string value = null;
		mStrings.TryGetValue(key, out value);
		return value;
	}

	// 添加风格。
	public void AddStyle(string key, Style value)
	{
		// Dictionary.Add throws on a duplicate or null key, so each key can be added only once per
		// language.
		mStyles.Add(key, value);
	}

	// 添加字符串。
	public void AddString(string key, string value)
	{
		mStrings.Add(key, value);
	}
}
