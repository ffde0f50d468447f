namespace EvsaNex.Core.Community.Rankings;

/// <summary>The ranking tables, in display order.</summary>
public enum RankingList
{
	/// <summary>By distance.</summary>
	Distance,

	/// <summary>By deliveries.</summary>
	Deliveries,

	/// <summary>By on-time deliveries.</summary>
	OnTime,

	/// <summary>By clean deliveries.</summary>
	Clean,

	/// <summary>By permits kept.</summary>
	PermitKept,

	/// <summary>By revenue.</summary>
	Revenue,

	/// <summary>By driving habits.</summary>
	Habits,

	/// <summary>By longest hauls.</summary>
	Hauls,

	/// <summary>The worst drivers.</summary>
	Worst,

	/// <summary>Companies.</summary>
	Companies,
}
