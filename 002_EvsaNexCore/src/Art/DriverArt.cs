namespace EvsaNex.Core.Art;

/// <summary>The three axle groups of the chassis, in the order its art splits them.</summary>
public enum Axle
{
	/// <summary>The front axle and its tyres.</summary>
	Steer,

	/// <summary>The drive axle's tyres: the same art as every other axle; only its rims are discs.</summary>
	Drive,

	/// <summary>One trailer axle's tyres and rims.</summary>
	Trailer,
}

/// <summary>
/// The gag flashes. The same panel, the same size, the same mark; only its colours change. The
/// declaration order is the index order in the generated data.
/// </summary>
public enum RoadGag
{
	/// <summary>Amber, for the fender bender.</summary>
	FenderBender,

	/// <summary>Red, for the tow away.</summary>
	TowAway,

	/// <summary>Yellow, for the moose crossing.</summary>
	MooseCrossing,

	/// <summary>Orange, for the jackknife.</summary>
	Jackknife,

	/// <summary>Blue, for the speed trap.</summary>
	SpeedTrap,

	/// <summary>Grey, for the lamp post.</summary>
	LampPost,

	/// <summary>Teal, for the lost trailer.</summary>
	LostTrailer,

	/// <summary>Neutral, for the honk.</summary>
	Honk,
}

/// <summary>Every gag sound file in the pack: one per line the gags can play.</summary>
public enum GagCue
{
	/// <summary>An angry driver. "It has always been the big money…"</summary>
	Angry,

	/// <summary>An apology. "Hey, who's driving this thing?"</summary>
	Sorry,

	/// <summary>The fender bender call, used twice. "What is it, a bloody field now? Get that vehicle off the road, lads."</summary>
	TowAway,

	/// <summary>The moose crossing call. "Beware of the moose, lads. Is this a highway or a bloody BBQ, eh?"</summary>
	Moose,

	/// <summary>The jackknife call. "Phew, watch where you're driving - what the heck!"</summary>
	Phew,

	/// <summary>The speed trap call. "Here comes the boss - watch that speed."</summary>
	Officer,

	/// <summary>The speed trap call. "Excuse me, but did anybody see that guy? 45 in a 25? Holy smokes!"</summary>
	Speeder,

	/// <summary>The lamp post call. "I ran a red light - haven't done that since I was 21. Holy smokes!"</summary>
	LampPost,

	/// <summary>The lost trailer call. "We sure lost it - I didn't even feel it come off."</summary>
	TrailerFound,

	/// <summary>The lost trailer owner's call into the radio. "I think I'm missing a trailer, short and green."</summary>
	TrailerOwner,

	/// <summary>The honk's key: no voice, only this sound of a factory horn.</summary>
	Honk,
}

/// <summary>Paint roles, in index order. The tones beside each are the reference brush only.</summary>
public enum Paint
{
	/// <summary>Pure black, flat down the chassis middle.</summary>
	Shadow,

	/// <summary>Graphite: the wheels, the fuel tank, every dark metal surface.</summary>
	Dark,

	/// <summary>Steel grey: the trailer body and the bumper.</summary>
	Trailer,

	/// <summary>Electric blue, quite flat over the bonnet, the doors and the body panels.</summary>
	Body,

	/// <summary>A deeper blue, lit from the corners, on the boxes at the body's rear.</summary>
	Shade,

	/// <summary>The sweep of light over the blue.</summary>
	Highlight,

	/// <summary>Glass and mirrors.</summary>
	Glass,

	/// <summary>Steel: the rims, the chassis rails and every metal trim.</summary>
	Chrome,

	/// <summary>Warm orange, flat: both indicators.</summary>
	Amber,

	/// <summary>Red, flat.</summary>
	Red,

	/// <summary>Red, washed to a near-white wherever the light strikes.</summary>
	RedGlow,

	/// <summary>Cool grey-blue, flat: the trailer lights.</summary>
	Lamp,

	/// <summary>Cool blue-white, hottest toward the lens.</summary>
	LampGlow,
}
