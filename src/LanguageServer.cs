/*
 * A static holder for the application-wide current Language. Both lookups return null while none
 * is set, and LanguageClient picks up a new language at its next timed check.
 */
using UnityEngine;

// 多语言功能服务器
public class LanguageServer
{
	private static Language mLanguage = null;

	// 设置当前语言。
	public static void SetLanguage(Language language)
	{
		mLanguage = language;
	}

	// 得到当前语言。
	public static Language GetLanguage()
	{
		return mLanguage;
	}

	// 得到当前语言中的风格。
	public static Style GetStyle(string key)
	{
		if (mLanguage == null)
			return null;
		
		return mLanguage.GetStyle(key);
	}

	// 得到当前语言中的字符串。
	public static string GetString(string key)
	{
		if (mLanguage == null)
			return null;
		
		return mLanguage.GetString(key);
	}
}
