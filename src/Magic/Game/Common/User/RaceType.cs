/*
 * Names the race kinds by fixed integer codes; no member uses 1.
 */
namespace Magic.Game.Common.User
{
public enum RaceType
{
	TRAINING = 0,
	QUALIFYING = 2,
	TOURNAMENT = 3,
	PRIVATETOURNAMENT = 4
}
}
