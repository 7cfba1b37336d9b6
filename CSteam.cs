/*
 * Connects the game to Steam. A MonoBehaviour pauses game time while the Steam overlay is open and
 * checks the local user's own auth ticket. Static members build and query the list of subscribed
 * Workshop items. RefreshWorkshopItems fills m_WorkshopItem with install folders and local
 * readiness, then sends an asynchronous detail query; its result adds titles and the "Type" tag
 * and sets m_WorkshopItemInit. The lookup and download-progress methods read that shared array, so
 * they return null or zero until a refresh has built it.
 */
using UnityEngine;
using Steamworks;

public class CSteam : MonoBehaviour
{
	public static bool
		m_OverlayOn	;
	protected Callback< GameOverlayActivated_t >
		OverlayCallback	;
	protected Callback< ValidateAuthTicketResponse_t >
		AuthTicketCallback	;
	private static HAuthTicket
		m_AuthTicket	;
	/// <summary>
	/// Time scale saved when the overlay opens, so the same value can be put back when it closes;
	/// it starts at 1, which is normal speed.
	/// </summary>
	private float
		fTimeScale	= 1	;
	/// <summary>
	/// Callbacks are registered only when Steam came up; otherwise the overlay pause and the auth
	/// result log never fire.
	/// </summary>
	private void OnEnable()
	{
		if( SteamManager.Initialized )
		{
			OverlayCallback	= Callback<GameOverlayActivated_t>.Create( OverlayActivateCB );
			AuthTicketCallback	= Callback<ValidateAuthTicketResponse_t>.Create( AuthTicketCB );
		}
	}
	private void OverlayActivateCB( GameOverlayActivated_t _Value )
	{
		if( _Value.m_bActive != 0 )
		{
			// The current scale is saved before it is forced to 0, so a game already in slow
			// motion resumes at that speed rather than at 1.
			fTimeScale			= Time.timeScale;
			Time.timeScale		= 0;
			m_OverlayOn			= true;
		}
		else
		{
			Time.timeScale		= fTimeScale;
			m_OverlayOn			= false;
		}
	}
	/// <summary>
	/// Answers the session started by BeginAuthSessionWithTicket. On success it logs whether the
	/// user owns the app, otherwise it logs the failure code, and in both cases it closes the
	/// ticket and the session.
	/// </summary>
	private void AuthTicketCB( ValidateAuthTicketResponse_t _Value )
	{
		CSteamID	SteamID	=SteamUser.GetSteamID();
		if( _Value.m_eAuthSessionResponse == EAuthSessionResponse.k_EAuthSessionResponseOK )
		{
			Debug.LogFormat( "Auth CallBack {0} => {1}", SteamID, SteamUser.UserHasLicenseForApp( SteamID, CGameSys.m_SteamAppID ) );
		}
		else
		{
			Debug.LogFormat( "Auth NoTicket {0} => {1}", SteamID, _Value.m_eAuthSessionResponse );
		}
		AuthTicketEnd();
	}

	public static void BeginAuthSessionWithTicket()
	{
		if( !SteamManager.Initialized )
			return;
		CSteamID	SteamID	= SteamUser.GetSteamID();
		// Steam gets a 2048-byte buffer; iTicketLength returns how many of those bytes hold the
		// ticket, and only that many are passed on.
		byte[] bTicket = new byte[ 2048 ];
		uint iTicketLength;
		m_AuthTicket		= SteamUser.GetAuthSessionTicket( bTicket, bTicket.Length, out iTicketLength );
		// Validates the user's own ticket against their own SteamID. On success the final answer
		// arrives later in AuthTicketCB, while a failure is closed down here at once.
		if( SteamUser.BeginAuthSession( bTicket, (int)iTicketLength, SteamID ) != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK )
		{
			Debug.LogFormat( "Auth Wrong Ticket {0}",SteamID );
			AuthTicketEnd();
		}
		else
		{
			Debug.LogFormat( "Auth Direct {0} => {1}", SteamID, SteamUser.UserHasLicenseForApp( SteamID, CGameSys.m_SteamAppID ) );
		}
	}
	/// <summary>
	/// Releases both the ticket kept in m_AuthTicket and the auth session for the current user;
	/// called from each end of the flow.
	/// </summary>
	private static void AuthTicketEnd()
	{
		SteamUser.CancelAuthTicket( m_AuthTicket );
		SteamUser.EndAuthSession( SteamUser.GetSteamID() );
	}

	public static WorkshopItem[]
		m_WorkshopItem				= null;
	public static bool
		m_WorkshopItemInit			= false;
	private static CallResult<SteamUGCQueryCompleted_t>
		m_SteamCallItemsQueryCompleted	= null;
	/// <summary>
	/// Returns how many subscribed items are installed and hold a Desc.ini; names and types come
	/// later from the asynchronous detail query and don't affect this count.
	/// </summary>
	public static int RefreshWorkshopItems()
	{
		if( !SteamManager.Initialized )
		{
			// With no Steam or no subscriptions, m_WorkshopItemInit is set at once, since no query
			// will follow to set it.
			m_WorkshopItemInit	= true;
			return 0;
		}
		uint					iCount	= SteamUGC.GetNumSubscribedItems();
		if( iCount == 0 )
		{
			m_WorkshopItemInit	= true;
			return 0;
		}
		PublishedFileId_t[]		ItemID	= new PublishedFileId_t[ iCount ];
		m_WorkshopItem			= new WorkshopItem[ iCount ];
		SteamUGC.GetSubscribedItems( ItemID, (uint)ItemID.Length );

		int	iFound	= 0;
		for( int iID=0; iID<iCount; iID++ )
		{
			m_WorkshopItem[ iID ]				= new WorkshopItem( );
			m_WorkshopItem[ iID ].FileId		= ItemID[ iID ];
			ulong	iSize;
			uint	iTimeStamp;
			// Tag receives the install folder, up to 1024 chars; a null folder marks the item as
			// NoItem.
			SteamUGC.GetItemInstallInfo( ItemID[ iID ], out iSize, out m_WorkshopItem[ iID ].Tag, 1024, out iTimeStamp );
			if( m_WorkshopItem[ iID ].Tag != null )
			{
				// Backslashes become slashes so the Desc.ini path built below uses one separator
				// style.
				m_WorkshopItem[ iID ].Tag		= m_WorkshopItem[ iID ].Tag.Replace( '\\', '/' );
				if( m_WorkshopItem[ iID ].IsInstalled() )
				{
					if( DataFile.FileExists( m_WorkshopItem[ iID ].Tag + "/Desc.ini", true ) )
					{
						m_WorkshopItem[ iID ].m_DescOk	= WorkshopItem.WorkshopItemState.Agree;
						iFound++;
					}
					else
						m_WorkshopItem[ iID ].m_DescOk	= WorkshopItem.WorkshopItemState.NoFile;
				}
				else
					m_WorkshopItem[ iID ].m_DescOk	= WorkshopItem.WorkshopItemState.NoItem;
			}
			else
				m_WorkshopItem[ iID ].m_DescOk	= WorkshopItem.WorkshopItemState.NoItem;
		}
		// The CallResult is created once and reused by later refreshes.
		if( m_SteamCallItemsQueryCompleted == null )
			m_SteamCallItemsQueryCompleted	= CallResult<SteamUGCQueryCompleted_t>.Create( SteamItemsQueryCompleted );
		// SteamItemsQueryCompleted pairs result i with m_WorkshopItem[i], relying on the position
		// order of ItemID used here.
		UGCQueryHandle_t	hItemQuery =SteamUGC.CreateQueryUGCDetailsRequest( ItemID, iCount );
		SteamUGC.SetReturnKeyValueTags( hItemQuery, true );
		m_SteamCallItemsQueryCompleted.Set( SteamUGC.SendQueryUGCRequest( hItemQuery ) );
		return iFound;
	}
	private static void SteamItemsQueryCompleted( SteamUGCQueryCompleted_t p, bool bIOFailure )
	{
		if( p.m_eResult != EResult.k_EResultOK )
		{
			// A failed query leaves the details empty, but the list still counts as initialised.
			m_WorkshopItemInit	= true;
			return;
		}
		SteamUGCDetails_t					Details;
		// Clamped to the array length so a result count larger than the list can't index past it.
		int		iMax	= Mathf.Min( (int)p.m_unNumResultsReturned, m_WorkshopItem.Length );
		for( uint i=0; i<iMax; i++ )
		{
			if( SteamUGC.GetQueryUGCResult( p.m_handle, i, out Details ) )
			{
				m_WorkshopItem[ i ].ItemName			= Details.m_rgchTitle;
				// ItemPath takes the item's description text, and Description takes the value of
				// the first "Type" tag.
				m_WorkshopItem[ i ].ItemPath	= Details.m_rgchDescription;
				uint		iKeyCount	= SteamUGC.GetQueryUGCNumKeyValueTags( p.m_handle, i );
				for( uint k=0; k<iKeyCount; k++ )
				{
					string	Key;
					string 	Value;
					// The key is read into 16 chars and the value into 32, so longer tags arrive
					// cut short.
					SteamUGC.GetQueryUGCKeyValueTag( p.m_handle, i, k, out Key, 16, out Value, 32 );
					if( Key == "Type" )
					{
						m_WorkshopItem[ i ].Description			= Value;
						break;
					}
				}
			}
		}
		SteamUGC.ReleaseQueryUGCRequest( p.m_handle );
		m_WorkshopItemInit			= true;
	}
	/// <summary>
	/// Returns ready items whose type tag equals _Type: null if no list was built, and an empty
	/// array if none match. A first pass sizes the array and a second fills it; the iCount guard
	/// keeps the fill inside that size.
	/// </summary>
	public static WorkshopItem[] GetWorkshopItemsByType( string _Type )
	{
		if( m_WorkshopItem == null )
			return null;
		int					iCount	= 0;
		for( int iID=0; iID<m_WorkshopItem.Length; iID++ )
		{
			if( m_WorkshopItem[ iID ].Description != _Type )
				continue;
			if( !m_WorkshopItem[ iID ].IsReady() )
				continue;
			iCount++;
		}

		WorkshopItem[]		Item	= new WorkshopItem[ iCount ];
		iCount	= 0;
		for( int iID=0; iID<m_WorkshopItem.Length; iID++ )
		{
			if( m_WorkshopItem[ iID ].Description != _Type )
				continue;
			if( !m_WorkshopItem[ iID ].IsReady() )
				continue;
			if( iCount < Item.Length )
				Item[ iCount++ ]				= m_WorkshopItem[ iID ];
		}
		return Item;
	}
	public static WorkshopItem FindWorkshopItem( string _ID )
	{
		if( m_WorkshopItem == null )
			return null;
		ulong	iID;
		// The ID is parsed as a decimal number, e.g. "123456" becomes PublishedFileId_t(123456);
		// the first item with that id is returned.
		if( !ulong.TryParse( _ID, out iID ) )
		{
			Debug.LogWarning( "CSteam.FindItem Can't parse ID to ulong : "+_ID );
			return null;
		}
		PublishedFileId_t	ItemID	= new PublishedFileId_t( iID );
		for( int iItem=0; iItem<m_WorkshopItem.Length; iItem++ )
		{
			if( m_WorkshopItem[ iItem ].FileId == ItemID )
				return m_WorkshopItem[ iItem ];
		}
		return null;
	}

	public static int CountPendingDownloads( string _Type = null )
	{
		ulong	i, k;
		string	s;
		return GetPendingDownloadInfo( _Type, out i, out k, out s );
	}
	/// <summary>
	/// Counts items of _Type, or all items when it is null, that are not ready, and sums the
	/// download progress Steam reports for them. E.g. one item at 30 of 100 bytes gives _Byte 30
	/// and _ByteRemain 70. Items whose download info fails still count but add no bytes; _DLName is
	/// the first reporting item's name.
	/// </summary>
	public static int GetPendingDownloadInfo( string _Type, out ulong _Byte, out ulong _ByteRemain, out string _DLName )
	{
		_ByteRemain	= _Byte	= 0;
		_DLName		=null;
		if( m_WorkshopItem == null )
			return 0;
		int		iCount	= 0;
		for( int iItem=0; iItem<m_WorkshopItem.Length; iItem++ )
		{
			if( _Type != null )
				if( m_WorkshopItem[ iItem ].Description != _Type )
					continue;
			if( m_WorkshopItem[ iItem ].IsReady() )
				continue;
			iCount++;
			ulong	iCurrent, iMax;
			if( !SteamUGC.GetItemDownloadInfo( m_WorkshopItem[ iItem ].FileId, out iCurrent, out iMax ) )
				continue;
			if( _DLName == null )
				_DLName	= m_WorkshopItem[ iItem ].ItemName;
			_Byte		+= iCurrent;
			_ByteRemain	+= iMax - iCurrent;
		}
		return iCount;
	}

}
