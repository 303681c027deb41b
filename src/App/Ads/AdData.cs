namespace App.Ads
{
/// <summary>
/// Exposure of one slot summed over its instances per level 0-4: seconds visible and views.
/// </summary>
public class AdData
{
	public float[] Seconds = new float[5];

	public float[] Views = new float[5];

	public void AddSeconds(float value, int level)
	{
		Seconds[level] += value;
	}

	public void AddViews(float value, int level)
	{
		Views[level] += value;
	}

	public bool IsEmpty()
	{
		for (int i = 0; i < 5; i++)
		{
			if (Seconds[i] > 0f || Views[i] > 0f)
			{
				return false;
			}
		}
		return true;
	}
}
}
