/*
 * Detects when one of five tracked loops is entered again without having exited, which is treated
 * as a crash. Enter and Exit flip a per-loop flag. A re-entry records the time and count and sends
 * them to the stats object if present. On the first such event it switches the phase to Exit,
 * which takes a crash screenshot.
 */
using System;
using UnityEngine;

public static partial class LoopTracker {
	/// <summary>
	/// Loop phase: Enter while loops run normally; any other phase follows a crash.
	/// </summary>
	public enum LoopPhase { Enter, Exit }
	public	static LoopPhase										currentPhase;
	// The loop that was re-entered last.
	public	static @in												pendingLoop;
	static private readonly String[]								m_Descr		= new String[]
	{
		"LoopGame", "LoopGuiRender", "LoopGuiProcess", "LoopInit", "LoopTour"
	};
	static private readonly bool[]									m_In		= new bool[ 5 ];
	static private readonly int[]									m_Count		= new int[ 5 ];
	static private readonly double[]								m_Time		= new double[ 5 ];

	public	static double											LastLoopTime	= -99999;
	public	static bool												PendingPhaseChange		= true;
	
	public static void Enter( @in _Value )
	{
		if( !TryEnter( _Value ) )
			Debug.LogError( "CLoop.Enter() called while still in loop ! Forgot to call CLoop.Exit() ?" );
		m_In[(int)_Value]	= true;
	}
	public static void Exit( @in _Value )
	{
		Assert.IsTrue( m_In[(int)_Value], "");
		m_In[(int)_Value]	= false;
	}
	
	/// <summary>
	/// Returns true when the loop may be entered; on re-entry it records the event and clears the
	/// flag, and Enter then sets it again.
	/// </summary>
	public static bool TryEnter( @in _Value )
	{
		int												iID			= (int)_Value;
		if( m_In[iID] )
		{
			LastLoopTime = m_Time[ iID ] = Helpers.RealTime;
			m_Count[iID]++;
			if( Helpers.m_pStats!=null )
			{
				Helpers.m_pStats.SetDouble( "Intern", m_Descr[iID], m_Count[iID] );
				Helpers.m_pStats.SetDouble( "Intern", m_Descr[iID]+"Time", m_Time[iID] );
			}
			m_In[(int)_Value]	= false;
			if( PendingPhaseChange )
			{
				// Cleared so only the first re-entry sets pendingLoop and takes a screenshot.
				PendingPhaseChange		= false;
				pendingLoop	= _Value;
				SetCurrentPhase( LoopPhase.Exit );
			}
			return false;
		}
		return true;
	}
	public static void SetCurrentPhase( LoopPhase _Acp = LoopPhase.Exit )
	{
		currentPhase		= _Acp;
		if( _Acp != LoopPhase.Enter )
		{
			CGameSys.m_pCurrent.TakeCrashScreenshot();
		}
	}
	public static void LogException( string _Text, Exception _Exception, string _Explain)
	{
		Debug.LogError( _Text+" : "+Helpers.BugFixPath( _Exception.ToString( ), "\n", _Explain+"\n" ).Replace( @"D:\Unity - All Versions\Projects\Tennis Elbow 4\Assets\Plugins\LibBase\", "Assets/Plugins/LibBase/" ) );		//Warning : " TE4 is hardcoded !!
	}
}
