/*
 * Per-user race settings with fixed defaults; RaceType is kept as a plain int.
 */
namespace Magic.Game.Common.User
{
public class XmlUserConfig
{
	public XmlTrackActivation TrackActivation = new XmlTrackActivation();

	public int TournamentId = -1;

	public string Language = "en";

	public int Weather = 3;

	public int RaceType;

	public string TrackName;
}
}
