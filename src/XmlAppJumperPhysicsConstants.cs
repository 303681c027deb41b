using System.Linq;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

[XmlType("AppSectionJumperPhysics")]
public class XmlAppSectionJumperPhysics : XmlSection
{    
    [XmlArray("AllPhysics"), XmlArrayItem("JumperPhysics")]
    public XmlAppJumperPhysics[] Physics;
    
    public XmlAppSectionJumperPhysics()
    {        
    }
    
    public XmlAppJumperPhysics GetJumperPhysics(int trackId, int tournamentId)
    {
        // The first matching entry wins, so the order in the file matters. Returns null when
        // nothing matches.
        return Physics.Where(e => e.IsActive(trackId, tournamentId)).FirstOrDefault();
    }
}

// class to hold fallback jumperconstants
[XmlType("JumperPhysics")]
public class XmlAppJumperPhysics
{
    [XmlAttribute]
    public int Id;

    public XmlAppJumperConstants JumperConstants;

    [XmlArray("Qualification"), XmlArrayItem("TrackId")]
    public int[] QualificationTrackIds;

    [XmlArray("Tournament"), XmlArrayItem("TournamentId")]
    public int[] TournamentIds;

    public XmlAppJumperPhysics()
    {
    }
    
    /// <summary>
    /// A negative tournamentId means qualification, which is matched on the track. An empty or
    /// missing list matches every id.
    /// </summary>
    public bool IsActive(int trackId, int tournamentId)
    {
        if (tournamentId < 0)
        {
            return QualificationTrackIds == null || QualificationTrackIds.Length == 0 || QualificationTrackIds.Contains(trackId);
        }

        return TournamentIds == null || TournamentIds.Length == 0 || TournamentIds.Contains(tournamentId);
    }
}

[XmlType("JumperConstants")]
public class XmlAppJumperConstants
{
    public float G = 9.81f;

	/// <summary>
	/// Coefficients for the lift (Ka) and drag (Kw) polynomials over the angle in degrees. The
	/// signs of the terms are fixed in code, so each entry must be positive.
	/// </summary>
	public float[] KaFactor = new float[] { 0.003600f,	0.00009356f,	0.00000015767f,	0.0000000296840f,	0.000000000308300f };
	public float[] KwFactor = new float[] { 0.002500f,	0.00001975700f,	0.00000631230f,	0.000000179480f,	0.0000000019120000f };
	    
	// Jump		
	public float JumpforceInfluence = 0.25f;			// Presure is not allways perfect, decided how strong this error influences the jump take off
	
	public float JumpPowerPeakTime = 0.7f;
	public float LandingPeakTime = 0.5f;
	
	public int PointsBaseFlying = 120;
	public int PointsBaseNormal = 60;
	public float PointsPerMeterFlying = 1.2f;
	public float PointsPerMeterNormal = 1.8f;
	    // Ramp    
    public float RampAcceleration = 0.0955f;
	/// <summary>
	/// Fractions of the ramp spline length, 0..1.
	/// </summary>
	public float RunningdistPressMinimum = 0.65f;		// Don't check for presuremessures until this distance (escape check in ramp)
	public float RunningdistReleaseMinimum = 0.85f;	    // releas button to late during ramp -> forced
			
	// General phys constants
	public float MinWinddrift = 0.001f;
	public float RampsplineStartoffset = 7.5f;
	
	public int PhysicStepSize = 50;					// too small = flippering, too big = doesn't work anymore
	public int LandingPoints = 80;					// Points for landing

	// Wind
	public float WindModifierVMobile = 0.2f;
	public float WindModifierHMobile = 0.7f;

	// Landung balance
	public float WindModulate = 0.002f;
	
	// Wind
	public float WindfactorMin = 0.6f;
	public float WindfactorK = 0.005f;
	
	// Jump panic
	public float WindforceBeginnerInfluence = 0.2f;
	public float WindforceAdvancedInfluence = 0.07f;
	
	public float IgnoreEdgeDistance = 2f;					// Start of jump this distance gets ignored
	
	// Skihop Usability
	public float DriftSlowdown = 0.005f;
	public float WinddriftInitialModulate = 0.00004f;		// First jump "how is the wind, is it strong or not"
	
	public int MinScore = 15;

	// Jump tolerance
	public float InitialPhi = 0.1f;				// Jump initial skier angle of impact in rad 
				
	// Jump control
	public float AngleDampeningFactor = 0.05f;				// "Inertia" of simulated joystick.
	/// <summary>
	/// Angles in radians. Negative means leaning forward; pitch is −15 − angle·30 degrees.
	/// </summary>
	public float JumpInitialAngle = -0.6f;				// Initial look in flight
	public float Minangle = -1;											// never backflip
	public float Maxangle = 0.1f;											// no power dive
	
	// Directional Control
	public float BorderK = 0.05f;						// kx in x = kx * z + d
	public float BorderD = 3f;				            // d in x = kx * z + d	

	public float LeanFactor = 0.01f;

    // Landing
    public int KpointTreshold = 170000;

	public float BeginnerPenalty = 0.945f;
	public float BeginnerMaxpenalty = 0.7f;
	public float SideforceFactor = 0.02f;
	
	public int MaxJudgesScore = 60;
}
