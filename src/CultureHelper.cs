using System.Globalization;

/// <summary>
/// Culture for dates: the edition's culture, else the UI language, else the invariant culture.
/// </summary>
public static class CultureHelper
{
	public static CultureInfo GetCulture(string cultureName, string language)
	{
		foreach (string name in new string[] { cultureName, language })
		{
			if (!string.IsNullOrEmpty(name))
			{
				try
				{
					return CultureInfo.GetCultureInfo(name);
				}
				catch (CultureNotFoundException)
				{
				}
			}
		}
		return CultureInfo.InvariantCulture;
	}
}
