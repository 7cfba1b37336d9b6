/*
 * Keeps a local copy of Steam achievements and stats in step with Steam. Initialize builds the
 * entries from name lists, registers three Steam callbacks and requests stats. OnUserStatsReceived
 * fills the copies and sets m_EnaData, which StoreStats requires before it writes. Entries are
 * indexed by the int value of EAchievement or EAchievementStat, so the name arrays passed to
 * Initialize must follow those enums' order. A stored StatsVersion that differs from the reset
 * version triggers a reset callback, a rewrite and a fresh request.
 */
using System.Collections;
using Steamworks;
using UnityEngine;
using j;

// Class to manage steam stats and achivements
public static partial class SteamAchievements
{
	/// <summary>
	/// One achievement: m_ID is the Steam API name, while Name, Description and Unlocked are filled
	/// from Steam when stats arrive.
	/// </summary>
	private class AchievementEntry
	{
		public string						Name;
		public string						m_ID;
		public string						Description;
		public bool							Unlocked;
		public AchievementEntry( string _ID, string _Name = "", string _Desc = "" )
		{
			m_ID								=_ID;
			Name								=_Name;
			Description								=_Desc;
			Unlocked							= false;
		}
	}
	private partial class StatEntry
	{
		public string						StatName;
		public StatType						m_StatType;
		/// <summary>
		/// IntValue serves NumberOnly stats, and FloatValue serves NumberFloat and AveFloat;
		/// m_StatType decides which one is live.
		/// </summary>
		public int							IntValue;
		public float						FloatValue;
		/// <summary>
		/// Count and session length last passed to SetAverageRateStat, kept so PushStat can send
		/// them again.
		/// </summary>
		public float						AverageCount	;
		public float						AverageSessionLength	;
		public StatEntry( string _Name, StatType _Type )
		{
			StatName								= _Name;
			m_StatType							= _Type;
		}
	}
	// Public function to set up stats and achievements.
	public static void Initialize( int iResetVersion,  string[] _WhatAchievement, string[] _WhatStats, StatType[] Types, StatsVersionCallback _CheckResetFunc = null )
	{
		m_ResetVersion	=iResetVersion;
		m_ResetCheckData		= _CheckResetFunc;
		if( _WhatAchievement!=null )
		{
			m_Achievement		= new AchievementEntry[ _WhatAchievement.Length ];
			for( int i=0; i<_WhatAchievement.Length; i++ )
			{
				m_Achievement[i	]= new AchievementEntry( _WhatAchievement[i] );	
			}
		}
		if( _WhatStats!=null )
		{
			m_Stats		= new StatEntry[ _WhatStats.Length ];
			for( int i=0; i<_WhatStats.Length; i++ )
			{
				// Types is read in step with _WhatStats, so it needs at least as many entries.
				m_Stats[i	]= new StatEntry( _WhatStats[i], Types[i] );	
			}
		}
		
		// Entries are built even without Steam, but then no callbacks are registered and the
		// setters below return early.
		if( !SteamManager.Initialized )
			return;
		m_GameID				= new CGameID( SteamUtils.GetAppID( ) );
		m_UserStatsReceived		= Callback<UserStatsReceived_t>.Create( OnUserStatsReceived );
		m_UserStatsStored		= Callback<UserStatsStored_t>.Create( OnUserStatsStored );
		m_UserAchievementStored	= Callback<UserAchievementStored_t>.Create( OnAchievementStored  );
		Assert.IsTrue(
			m_UserStatsReceived!=null && m_UserStatsStored!=null && m_UserAchievementStored!= null,
			"Wohoh!"
		);
		
		// Data stays disabled until OnUserStatsReceived succeeds, so no StoreStats runs before
		// Steam's values are loaded.
		m_EnaData	= false;
		RequestStats( );
	}
	
	public static void RequestStats( )
	{
		// Nothing is requested once data is loaded or while a retry coroutine runs; if Steam
		// refuses the request, a coroutine retries it.
		if ( m_EnaData || m_ReqData )
			return;
		else if( !SteamUserStats.RequestCurrentStats( ) )
		{
			m_ReqData	= true;
			Helpers.m_pCurrent.StartCoroutine( RequestStatsRoutine() );
		}
	}
	public static IEnumerator RequestStatsRoutine()
	{
		while( true )
		{
			// Retries every half second until Steam accepts the request, then clears m_ReqData so
			// RequestStats can run again.
			yield return new WaitForSeconds(0.5f);
			if( SteamUserStats.RequestCurrentStats( ) )
			{
				m_ReqData	= false;
				yield break;
			}
		}
	}
	
	public static void StoreStats( )
	{
		// Storing waits for loaded data and is skipped while a retry runs; a refused store is
		// retried every half second by StoreStatsRoutine.
		if( !m_EnaData || m_UpdData )
			return;
		else if(!SteamUserStats.StoreStats( ) )
		{
			m_UpdData	= true;
			Helpers.m_pCurrent.StartCoroutine( StoreStatsRoutine() );
		}
	}
	public static IEnumerator StoreStatsRoutine()
	{
		while( true )
		{
			yield return new WaitForSeconds(0.5f);
			if( SteamUserStats.StoreStats( ) )
			{
				m_UpdData	= false;
				yield break;
			}
		}
	}

	public static void UnlockAchievement( EAchievement _Ach )
	{
		if( !SteamManager.Initialized )
			return;
		AchievementEntry	Ach	= m_Achievement[ (int)_Ach ];
		// The local flag avoids resending; it reflects Steam's state only after
		// OnUserStatsReceived has read it.
		if( Ach.Unlocked )
			return;
		Ach.Unlocked		= true;
		SteamUserStats.SetAchievement( Ach.m_ID.ToString( ) );
		StoreStats();
	}
	public static void LockAchievement( EAchievement _Ach )
	{
		if( !SteamManager.Initialized )
			return;
		AchievementEntry	Ach	= m_Achievement[ (int)_Ach ];
		if( Ach.Unlocked == false )
			return;
		Ach.Unlocked		= false;
		SteamUserStats.ClearAchievement( Ach.m_ID );
		StoreStats();
	}
	
	/// <summary>
	/// Resends the cached value for the stat's type. For AveFloat it resubmits the last count and
	/// duration and reads back the average Steam computes into FloatValue.
	/// </summary>
	public static void PushStat( EAchievementStat _Stat, bool _Store )
	{
		if( !SteamManager.Initialized )
			return;
		StatEntry Stat	= m_Stats[ (int)_Stat ];
		switch( Stat.m_StatType )
		{
		case StatType.NumberOnly:
			SteamUserStats.SetStat( Stat.StatName, Stat.IntValue		);
			break;
		case StatType.NumberFloat:
			SteamUserStats.SetStat( Stat.StatName, Stat.FloatValue		);
			break;
		case StatType.AveFloat:
			SteamUserStats.UpdateAvgRateStat( Stat.StatName, Stat.AverageCount, Stat.AverageSessionLength );
			SteamUserStats.GetStat( Stat.StatName, out Stat.FloatValue );
			break;
		}		
		if( _Store )
			StoreStats();
	}
	/// <summary>
	/// Returns the cached value, not a fresh read from Steam; a non-integer stat logs an error and
	/// gives 0.
	/// </summary>
	public static int GetIntStat( EAchievementStat _Stat )
	{
		if( !SteamManager.Initialized )
			return 0;
		StatEntry Stat	= m_Stats[ (int)_Stat ];
		switch( Stat.m_StatType )
		{
		case StatType.NumberOnly:
			return Stat.IntValue;
		default:
			Debug.LogError( "Warning: Stat "+_Stat+" is Integer!" );
			break;
		}
		return 0;
	}
	public static void SetIntStat( EAchievementStat _Stat, int _Value, bool _Store = true )
	{
		if( !SteamManager.Initialized )
			return;
		StatEntry Stat	= m_Stats[ (int)_Stat ];
		switch( Stat.m_StatType )
		{
		case StatType.NumberOnly:
			Stat.IntValue		= _Value;
			SteamUserStats.SetStat( Stat.StatName, Stat.IntValue		);
			break;
		default:
			Debug.LogError( "Warning: Stat "+_Stat+" is Integer!" );
			break;
		}
		// Like the setters below, this calls SteamUserStats.StoreStats directly, so it neither
		// waits for m_EnaData nor retries on refusal.
		if( _Store )
			SteamUserStats.StoreStats();
	}
	public static void SetFloatStat( EAchievementStat _Stat, float _Value, bool _Store = true  )
	{
		if( !SteamManager.Initialized )
			return;
		StatEntry Stat	= m_Stats[ (int)_Stat ];
		switch( Stat.m_StatType )
		{
		case StatType.NumberFloat:
			Stat.FloatValue		= _Value;
			SteamUserStats.SetStat( Stat.StatName, Stat.FloatValue		);
			break;
		default:
			Debug.LogError( "Warning: Stat"+_Stat+" is Float!" );
			break;
		}		
		if( _Store )
			SteamUserStats.StoreStats();
	}
	public static void SetAverageRateStat( EAchievementStat _Stat, float _Count, float _DurationSec, bool _Store = true  )
	{
		if( !SteamManager.Initialized )
			return;
		StatEntry Stat	= m_Stats[ (int)_Stat ];
		switch( Stat.m_StatType )
		{
		case StatType.AveFloat:
			Stat.AverageCount= _Count;
			Stat.AverageSessionLength	= _DurationSec;
			SteamUserStats.UpdateAvgRateStat( Stat.StatName, Stat.AverageCount, Stat.AverageSessionLength );
			SteamUserStats.GetStat( Stat.StatName, out Stat.FloatValue );
			break;
		default:
			Debug.LogError( "Warning: Stat "+_Stat+" is Average!" );
			break;
		}
		if( _Store )
			SteamUserStats.StoreStats();
	}
	/// <summary>
	/// Only raises the stat: a value at or below the cached one leaves it untouched, though a store
	/// is still requested when _Store is set.
	/// </summary>
	public static void SetMaxIntStat( EAchievementStat _Stat, int _Value, bool _Store = true  )
	{
		if( !SteamManager.Initialized )
			return;
		StatEntry Stat	= m_Stats[ (int)_Stat ];
		switch( Stat.m_StatType )
		{
		case StatType.NumberOnly:
			if( _Value > Stat.IntValue )
			{
				Stat.IntValue		= _Value;
				SteamUserStats.SetStat( Stat.StatName, _Value );			
			}
			break;
		default:
			Debug.LogError( "Warning: Stat "+_Stat+" is Integer!" );
			break;
		}
		if( _Store )
			SteamUserStats.StoreStats();
	}
	public static void IncrementIntStat( EAchievementStat _Stat, int _Value = 1, bool _Store = true )
	{
		if( !SteamManager.Initialized )
			return;
		StatEntry Stat	= m_Stats[ (int)_Stat ];
		switch( Stat.m_StatType )
		{
		case StatType.NumberOnly:
			int iValue	= Stat.IntValue;
			Stat.IntValue	+= _Value;
			// Undoes the add when it overflowed. If both operands are positive, or both are not,
			// and the result's sign differs from the old value's, the sum wrapped. E.g.
			// int.MaxValue + 1 wraps to int.MinValue and is reverted, while 5 + -10 = -5 is kept.
			if( !( (iValue > 0) ^ (_Value > 0) ) && ( (iValue > 0)  ^ (Stat.IntValue > 0) ) )
				Stat.IntValue	-= _Value;
			else
				SteamUserStats.SetStat( Stat.StatName, Stat.IntValue		);
			break;
		default:
			Debug.LogError( "Warning: Stat "+_Stat+" is Integer!" );
			break;
		}
		if( _Store )
			SteamUserStats.StoreStats();
	}
	public static void IncrementFloatStat( EAchievementStat _Stat, float _Value, bool _Store = true)
	{
		if( !SteamManager.Initialized )
			return;
		StatEntry Stat	= m_Stats[ (int)_Stat ];
		switch( Stat.m_StatType )
		{
		case StatType.NumberFloat:
			Stat.FloatValue	+= _Value;
			SteamUserStats.SetStat( Stat.StatName, Stat.FloatValue		);
			break;
		default:
			Debug.LogError( "Warning: Stat "+_Stat+" is Float!" );
			break;
		}		
		if( _Store )
			SteamUserStats.StoreStats();
	}
	
	
	
	//-----------------------------------------------------------------------------
	// Purpose: We have stats data from Steam. It is authoritative, so update
	//          our data with those results now.
	//-----------------------------------------------------------------------------
	public static void OnUserStatsReceived( UserStatsReceived_t pCallback )
	{
		if( !SteamManager.Initialized )
			return;
		// we may get callbacks for other games' stats arriving, ignore them
		if ( (ulong)m_GameID == pCallback.m_nGameID )
		{
			if ( pCallback.m_eResult == EResult.k_EResultOK )
			{
				Debug.Log( "Received stats and achievements from Steam\n" );

				int	ResetFoundID	= -1;
				int	ResetValue		= -1;
				m_EnaData	= true;
				// load achievements
				foreach ( AchievementEntry ach in m_Achievement ?? new AchievementEntry[0] )
				{
					// GetAchievement writes straight into the entry's Unlocked flag; the display
					// name and description are fetched only when it succeeds.
					bool	bOK	= SteamUserStats.GetAchievement( ach.m_ID, out ach.Unlocked);
					if ( bOK )
					{
						ach.Name 	= SteamUserStats.GetAchievementDisplayAttribute( ach.m_ID.ToString( ), "name" );
						ach.Description	= SteamUserStats.GetAchievementDisplayAttribute( ach.m_ID.ToString( ), "desc" );
					}
					else
					{
						Debug.LogWarning( "SteamUserStats.GetAchievement failed for Achievement " + ach.m_ID + "\nIs it registered in the Steam Partner site?" );
					}
				}
	
				// load stats
				for( int k=0; k<m_Stats.Length; k++ )
				{
					StatEntry	Stat	= m_Stats[ k ];
					switch( Stat.m_StatType )
					{
					case StatType.NumberOnly:
						SteamUserStats.GetStat( Stat.StatName, out Stat.IntValue		);
						// With a reset version set, a StatsVersion stat that differs marks a
						// reset; its index and old value are kept for after the loop.
						if( m_ResetVersion!= 0 && Stat.StatName == "StatsVersion" )
						{
							if( Stat.IntValue != m_ResetVersion )
							{
								ResetValue	= Stat.IntValue;
								ResetFoundID= k;
							}
						}
						break;
						case StatType.NumberFloat:
						SteamUserStats.GetStat( Stat.StatName, out Stat.FloatValue		);
						break;
					case StatType.AveFloat:
						SteamUserStats.GetStat( Stat.StatName, out Stat.FloatValue		);
						break;
					}
				}
				if( ResetFoundID>=0 )
				{
					if( m_ResetCheckData != null )
						m_ResetCheckData( ResetValue );
					// The index doubles as the enum value, which holds because m_Stats follows
					// EAchievementStat order. Writing the new version, disabling data and
					// requesting again makes the next callback load fresh values, and a reply with
					// a matching version ends the cycle.
					SetIntStat( (EAchievementStat)ResetFoundID, m_ResetVersion );
					m_EnaData	= false;
					RequestStats( );
				}
			}
			else
			{
				Debug.Log( "RequestStats - failed, " + pCallback.m_eResult );
			}
		}
	}
	
	static void OnUserStatsStored( UserStatsStored_t pCallback )
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if ( (ulong) m_GameID == pCallback.m_nGameID )
		{
			if ( pCallback.m_eResult ==EResult.k_EResultOK)
			{
			}
			else if ( pCallback.m_eResult == EResult.k_EResultInvalidParam )
			{
				// One or more stats we set broke a constraint. They've been reverted,
				// and we should re-iterate the values now to keep in sync.
				Debug.Log( "StoreStats - some failed to validate" );
				// Fake up a callback here so that we re-load the values.
				UserStatsReceived_t callback = new UserStatsReceived_t();
				// Reuses OnUserStatsReceived with a success result for this game, so the local
				// copies take Steam's reverted values.
				callback.m_eResult = EResult.k_EResultOK;
				callback.m_nGameID = (ulong)m_GameID;
				OnUserStatsReceived( callback );
			}
			else
			{
				Debug.Log( "StoreStats - failed, " + pCallback.m_eResult );
			}
		}
	}
	
	//-----------------------------------------------------------------------------
	// Purpose: An achievement was stored
	//-----------------------------------------------------------------------------
	private static void OnAchievementStored( UserAchievementStored_t pCallback )
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if ( (ulong)m_GameID == pCallback.m_nGameID )
		{
			// A max progress of 0 means a full unlock; otherwise the callback reports progress.
			if ( pCallback.m_nMaxProgress == 0 )
			{
				Debug.Log( "Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!" );
			}
			else
			{
				Debug.Log( "Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")" );
			}
		}
	}
	
	// Accessors for the stats and achievements themselves.
	private static AchievementEntry[	]m_Achievement	= null;
	private static StatEntry[			]m_Stats		= null;
		
	private static int						m_ResetVersion;
	private static StatsVersionCallback		m_ResetCheckData;
	
	/// <summary>
	/// True once Steam's stats are loaded; it gates StoreStats and stops further RequestStats.
	/// </summary>
	private static bool						m_EnaData;
	/// <summary>
	/// Set while StoreStatsRoutine or RequestStatsRoutine is retrying, so at most one retry of each
	/// runs at a time.
	/// </summary>
	private static bool						m_UpdData;
	private static bool						m_ReqData;

	private static Steamworks.CGameID					m_GameID;
	/// <summary>
	/// Callback objects are held in static fields so their registrations stay referenced.
	/// </summary>
	private static Callback<UserStatsReceived_t>		m_UserStatsReceived;
	private static Callback<UserStatsStored_t>			m_UserStatsStored;
	private static Callback<UserAchievementStored_t>	m_UserAchievementStored;
}
