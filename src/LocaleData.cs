/*
 * One localized text row: data[0] is the ID, and each language sits at its Lang value plus one, so
 * en reads data[2].
 */
using System;

[Serializable]
public class LocaleData
{
	public enum Lang
	{
		ko = 0,
		en = 1,
		ja = 2,
	}

	public string id;
	public string[] data;

	public LocaleData(string[] data)
	{
		id = data[(int)Lang.ko];
		this.data = data;
	}

	public string Get(Lang lang)
	{
		return data[(int)lang + 1]; // first one is ID
	}

	public override string ToString()
	{
		return string.Join("|", data);
	}
}
