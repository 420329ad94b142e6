/*
 * Connects a Crestron SIMPL+ program to a Lode media player driver. Pushes, analog changes and
 * serial strings from the program go to a LodeMediaPlayer (MP) or its LodeClient (LC), and client
 * events come back on digital, analog and serial outputs. LogosSplusInitialize builds and binds
 * the signals, and LogosSimplSharpInitialize creates MP and LC. FunctionMain then wires the
 * outbound delegate, replaces LC with the player's own client, subscribes six client events, and
 * calls MP.Initialize either at once or from a wait callback. Volume is 0–65535 on analog signals
 * and 0–100 toward the driver, scaled by 655.
 */
using System;
using System.Linq;
using Crestron.SimplSharp;                          	// For Basic SIMPL# Classes
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;
using UserModule_LODE_MEDIA_PLAYER_DRIVER_1_5_2;
using LodeMediaPlayerDriver;

namespace UserModule_LODE_MEDIA_PLAYER_DRIVER_1_5_2
{
    /// <summary>
    /// S+ module object whose fields are the signals and the two driver objects that every handler
    /// below shares.
    /// </summary>
    public class UserModuleClass_LODE_MEDIA_PLAYER_DRIVER_1_5_2 : SplusObject
    {
        /// <summary>
        /// Signal indices are fixed per signal kind. They must match the order the inputs, outputs
        /// and parameters are declared to the SIMPL program, and each kind keeps its own numbering.
        /// Parameters start at 10.
        /// </summary>
        const uint ETHERNETADAPTERID__AnalogSerialInput__ = 0;
        const uint CIP_PORT__AnalogSerialInput__ = 1;
        const uint FROM_MEDIA_PLAYER__AnalogSerialInput__ = 2;
        const uint APICOMMAND__AnalogSerialInput__ = 3;
        const uint ADDZONE__AnalogSerialInput__ = 4;
        const uint VOLUMEIN__AnalogSerialInput__ = 5;
        const uint MUTEIN__DigitalInput__ = 0;
        const uint REFRESH__DigitalInput__ = 1;
        const uint VOLUMEUP__DigitalInput__ = 2;
        const uint VOLUMEDOWN__DigitalInput__ = 3;
        const uint REMOVEFROMMASTER__DigitalInput__ = 4;
        const uint DEVICEISOFFLINE__DigitalOutput__ = 0;
        const uint ISVARIABLEVOLUME__DigitalOutput__ = 1;
        const uint ISMASTER__DigitalOutput__ = 2;
        const uint TOMEDIAPLAYER__AnalogSerialOutput__ = 0;
        const uint BLUREDBACKGROUDURL__AnalogSerialOutput__ = 1;
        const uint PLAYERNAME__AnalogSerialOutput__ = 2;
        const uint PLAYERMASTERNAME__AnalogSerialOutput__ = 3;
        const uint CURRENTTRACK__AnalogSerialOutput__ = 4;
        const uint CURRENTALBUMART__AnalogSerialOutput__ = 5;
        const uint VOLUMEOUT__AnalogSerialOutput__ = 6;
        const uint MUTEOUT__AnalogSerialOutput__ = 7;
        const uint LODEIPADDRESS__Parameter__ = 10;
        const uint LODEPORT__Parameter__ = 11;
        const uint ZONENAME__Parameter__ = 12;
        
        Crestron.Logos.SplusObjects.AnalogInput ETHERNETADAPTERID;
        Crestron.Logos.SplusObjects.AnalogInput CIP_PORT;
        Crestron.Logos.SplusObjects.StringInput FROM_MEDIA_PLAYER;
        Crestron.Logos.SplusObjects.StringInput APICOMMAND;
        Crestron.Logos.SplusObjects.StringInput ADDZONE;
        Crestron.Logos.SplusObjects.AnalogInput VOLUMEIN;
        Crestron.Logos.SplusObjects.DigitalInput MUTEIN;
        Crestron.Logos.SplusObjects.DigitalInput REFRESH;
        Crestron.Logos.SplusObjects.DigitalInput VOLUMEUP;
        Crestron.Logos.SplusObjects.DigitalInput VOLUMEDOWN;
        Crestron.Logos.SplusObjects.DigitalInput REMOVEFROMMASTER;
        Crestron.Logos.SplusObjects.DigitalOutput DEVICEISOFFLINE;
        Crestron.Logos.SplusObjects.DigitalOutput ISVARIABLEVOLUME;
        Crestron.Logos.SplusObjects.DigitalOutput ISMASTER;
        Crestron.Logos.SplusObjects.StringOutput TOMEDIAPLAYER;
        Crestron.Logos.SplusObjects.StringOutput BLUREDBACKGROUDURL;
        Crestron.Logos.SplusObjects.StringOutput PLAYERNAME;
        Crestron.Logos.SplusObjects.StringOutput PLAYERMASTERNAME;
        Crestron.Logos.SplusObjects.StringOutput CURRENTTRACK;
        Crestron.Logos.SplusObjects.StringOutput CURRENTALBUMART;
        Crestron.Logos.SplusObjects.AnalogOutput VOLUMEOUT;
        Crestron.Logos.SplusObjects.AnalogOutput MUTEOUT;
        Crestron.Logos.SplusObjects.StringParameter LODEIPADDRESS;
        Crestron.Logos.SplusObjects.StringParameter LODEPORT;
        Crestron.Logos.SplusObjects.StringParameter ZONENAME;
        
        /// <summary>
        /// The player object owns the server link. Its MessageOut delegate feeds TOMEDIAPLAYER, and
        /// its Initialize call starts the connection.
        /// </summary>
        LodeMediaPlayer MP;
        /// <summary>
        /// Client that raises track, connection, zone, volume, mute and zones events and takes
        /// zone, volume and raw API commands. FunctionMain replaces the instance created in
        /// LogosSimplSharpInitialize with MP.lodeClient, so before FunctionMain runs, commands and
        /// subscriptions would reach a different object.
        /// </summary>
        LodeClient LC; 
        /// <summary>
        /// Delegate for the startup wait. It is created in LogosSplusInitialize and used by
        /// FunctionMain when initialization is not yet complete.
        /// </summary>
        WaitFunction __SPLS_TMPVAR__WAITLABEL_0___Callback;
        SplusNVRAM _SplusNVRAM;
        /// <summary>
        /// Static, so one lock is shared by every instance of this module in the program.
        /// FunctionMain uses it only around event subscriptions.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();    
		
		/// <summary>
		/// Routes every outbound message of the player to SENDSTREAM. It runs in FunctionMain
		/// before FINISHINITIALIZATION, so no message produced during Initialize is lost.
		/// </summary>
		void REGDELEGATES(SplusExecutionContext __context__)
		{
			__context__.SourceCodeLine = 66;
			MP.MessageOut = SENDSTREAM;
		}
		
		/// <summary>
		/// Reads CIP_PORT and ETHERNETADAPTERID at the moment of the call, so both analog inputs
		/// must already hold their values. The third argument is always 0. The IP address, port and
		/// zone name come from the module parameters as text.
		/// </summary>
		void FINISHINITIALIZATION(SplusExecutionContext __context__)
		{
			__context__.SourceCodeLine = 71;
			MP.Initialize((ushort) ( CIP_PORT  .UshortValue ) , (ushort) ( ETHERNETADAPTERID  .UshortValue ) , (ushort) ( 0 ) , LODEIPADDRESS  .ToString() , LODEPORT  .ToString() , ZONENAME  .ToString() ) ;
		}
		
		/// <summary>
		/// Callback for MP.MessageOut. It runs on a driver thread, so it opens its own S+ execution
		/// context before touching outputs, and it prints each string before passing it to
		/// TOMEDIAPLAYER.
		/// </summary>
		public void SENDSTREAM ( SimplSharpString STREAMOUT ) 
		{
			CrestronString localString;
			// ASCII buffer sized for 255 characters, replaced below by the converted incoming
			// string.
			localString  = new CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 255, this );
			
			try
			{
				SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
				
				__context__.SourceCodeLine = 77;
				localString  = (CrestronString)( STREAMOUT  .ToString() ) ; 
				__context__.SourceCodeLine = 78;
				Print ( "Receiving string from server {0} \r\n" , localString  ) ; 
				__context__.SourceCodeLine = 79;
				TOMEDIAPLAYER  .UpdateValue ( localString  ) ; 
				
				
			}
			finally { ObjectFinallyHandler(); }
		}
		
		/// <summary>
		/// Toggles mute from the last state reported by the client rather than from any local flag.
		/// If MUTEOUT is 0, mute(1) is sent, and if it is any nonzero value, mute(0) is sent.
		/// MUTEOUT only changes when MUTEEVENTHANDLER receives a reply, so quick double presses can
		/// send the same request twice.
		/// </summary>
		object MUTEIN_OnPush_0 ( Object __EventInfo__ )
		
			{
			try
			{
				SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
				SplusExecutionContext __context__ = SplusThreadStartCode(__EventInfo__);
				__context__.SourceCodeLine = 84;
				MP . mute ( Functions.Not( MUTEOUT  .Value ) ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler( __EventInfo__ ); }
			return this;
			
		}
		
		
		/// <summary>
		/// A REFRESH push asks the player to connect to the server again. Nothing is reset locally.
		/// </summary>
		object REFRESH_OnPush_1 ( Object __EventInfo__ )
		
			{
			try
			{
				SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
				SplusExecutionContext __context__ = SplusThreadStartCode(__EventInfo__);
				__context__.SourceCodeLine = 89;
				MP . connectToServer ( ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler( __EventInfo__ ); }
			return this;
			
		}
		
		
		/// <summary>
		/// Raises volume by 3276 on the 0–65535 scale, about five steps on the 0–100 driver scale,
		/// then converts it. Example: VOLUMEOUT 32750 gives 36026, and 36026 / 655 = 55 in integer
		/// division. The starting point is VOLUMEOUT, the last volume reported by the client.
		/// </summary>
		object VOLUMEUP_OnPush_2 ( Object __EventInfo__ )
		
			{
			try
			{
				SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
				SplusExecutionContext __context__ = SplusThreadStartCode(__EventInfo__);
				ushort LOCALVOL = 0;
				
				
				__context__.SourceCodeLine = 96;
				// The sum is computed in int, so it cannot wrap. Values above 65535 are clamped,
				// which at the top end gives 65535 / 655 = 100.
				if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( (VOLUMEOUT  .Value + 3276) > 65535 ) ))  ) 
					{
					__context__.SourceCodeLine = 98;
					LOCALVOL = (ushort) ( 65535 ) ; 
					}
				
				else 
					{
					__context__.SourceCodeLine = 102;
					LOCALVOL = (ushort) ( (VOLUMEOUT  .Value + 3276) ) ; 
					}
				
				__context__.SourceCodeLine = 105;
				LOCALVOL = (ushort) ( (LOCALVOL / 655) ) ; 
				__context__.SourceCodeLine = 106;
				LC . setVolume ( (ushort)( LOCALVOL ) ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler( __EventInfo__ ); }
			return this;
			
		}
		
		
		/// <summary>
		/// Lowers volume by 3276 and converts it to 0–100. Example: VOLUMEOUT 32750 gives 29474,
		/// and 29474 / 655 = 44. Because of integer division, a step down from 55 and a step up
		/// from 44 do not return to the same value.
		/// </summary>
		object VOLUMEDOWN_OnPush_3 ( Object __EventInfo__ )
		
			{
			try
			{
				SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
				SplusExecutionContext __context__ = SplusThreadStartCode(__EventInfo__);
				ushort LOCALVOL = 0;
				
				
				__context__.SourceCodeLine = 113;
				// Checked before subtracting, so the ushort cannot wrap below zero. Anything under
				// 3276 becomes 0.
				if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( VOLUMEOUT  .Value < 3276 ) ))  ) 
					{
					__context__.SourceCodeLine = 115;
					LOCALVOL = (ushort) ( 0 ) ; 
					}
				
				else 
					{
					__context__.SourceCodeLine = 119;
					LOCALVOL = (ushort) ( (VOLUMEOUT  .Value - 3276) ) ; 
					}
				
				__context__.SourceCodeLine = 122;
				LOCALVOL = (ushort) ( (LOCALVOL / 655) ) ; 
				__context__.SourceCodeLine = 123;
				LC . setVolume ( (ushort)( LOCALVOL ) ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler( __EventInfo__ ); }
			return this;
			
		}
		
		
		/// <summary>
		/// Asks the client to remove this module's own zone, given by the ZONENAME parameter, from
		/// its group.
		/// </summary>
		object REMOVEFROMMASTER_OnPush_4 ( Object __EventInfo__ )
		
			{
			try
			{
				SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
				SplusExecutionContext __context__ = SplusThreadStartCode(__EventInfo__);
				__context__.SourceCodeLine = 128;
				LC . removeZone ( ( ZONENAME  .ToString()) ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler( __EventInfo__ ); }
			return this;
			
		}
		
		
		/// <summary>
		/// Each change of the ADDZONE string, which holds at most 50 characters, passes that zone
		/// name to the client to add. Sending the same text twice does not raise a second change.
		/// </summary>
		object ADDZONE_OnChange_5 ( Object __EventInfo__ )
		
			{
			try
			{
				SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
				SplusExecutionContext __context__ = SplusThreadStartCode(__EventInfo__);
				__context__.SourceCodeLine = 133;
				LC . addZone ( ( ADDZONE  .ToString()) ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler( __EventInfo__ ); }
			return this;
			
		}
		
		
		/// <summary>
		/// Sets an absolute volume from the analog input. Integer division maps 0–65535 to 0–100
		/// (65535 / 655 = 100, and anything under 655 gives 0). Unlike the up and down handlers,
		/// this one calls MP rather than LC.
		/// </summary>
		object VOLUMEIN_OnChange_6 ( Object __EventInfo__ )
		
			{
			try
			{
				SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
				SplusExecutionContext __context__ = SplusThreadStartCode(__EventInfo__);
				__context__.SourceCodeLine = 138;
				MP . setVolume ( (ushort)( (VOLUMEIN  .UshortValue / 655) ) ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler( __EventInfo__ ); }
			return this;
			
		}
		
		
		/// <summary>
		/// Text from the SIMPL side is printed and handed to the player's MessageIn, which is the
		/// reverse of the SENDSTREAM path.
		/// </summary>
		object FROM_MEDIA_PLAYER_OnChange_7 ( Object __EventInfo__ )
		
			{
			try
			{
				SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
				SplusExecutionContext __context__ = SplusThreadStartCode(__EventInfo__);
				__context__.SourceCodeLine = 143;
				Print ( "Sending string to server {0} \r\n" , FROM_MEDIA_PLAYER ) ; 
				__context__.SourceCodeLine = 144;
				MP . MessageIn ( ( FROM_MEDIA_PLAYER  .ToString()) ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler( __EventInfo__ ); }
			return this;
			
		}
		
		
		/// <summary>
		/// Passes the raw serial text to the client as an API command without checking it.
		/// </summary>
		object APICOMMAND_OnChange_8 ( Object __EventInfo__ )
		
			{
			try
			{
				SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
				SplusExecutionContext __context__ = SplusThreadStartCode(__EventInfo__);
				__context__.SourceCodeLine = 149;
				LC . sendCommand ( ( APICOMMAND  .ToString()) ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler( __EventInfo__ ); }
			return this;
			
		}
		
		
		/// <summary>
		/// Runs on a client thread when the track changes. The blurred background URL is the album
		/// art URL with the query "?blur=true" appended, and CURRENTALBUMART gets the plain URL.
		/// </summary>
		public void TRACKEVENTHANDLER (  object __sender__, LodeMediaPlayerDriver.TrackEventArgs E )
		{
			LodeMediaPlayerDriver.LodeClient client = (LodeMediaPlayerDriver.LodeClient)__sender__;
			try
			{
				SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
				
				
				__context__.SourceCodeLine = 154;
				BLUREDBACKGROUDURL  .UpdateValue ( E . albumArt + "?blur=true"  ) ; 
				__context__.SourceCodeLine = 155;
				CURRENTTRACK  .UpdateValue ( E . title  ) ; 
				__context__.SourceCodeLine = 156;
				CURRENTALBUMART  .UpdateValue ( E . albumArt  ) ; 
				
				
			}
			finally { ObjectFinallyHandler(); }
		}
		
		
		/// <summary>
		/// DEVICEISOFFLINE is the logical inverse of E.connected. When the device is back online,
		/// the current volume and mute values are written again to their outputs.
		/// </summary>
		public void CONNECTIONEVENTHANDLER (  object __sender__, LodeMediaPlayerDriver.ConnectionEventArgs E )
		{
			LodeMediaPlayerDriver.LodeClient client = (LodeMediaPlayerDriver.LodeClient)__sender__;
			try
			{
				SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
				
				
				__context__.SourceCodeLine = 161;
				DEVICEISOFFLINE . Value = (int) ( Functions.Not( E . connected ) ) ; 
				__context__.SourceCodeLine = 162;
				if ( Functions.TestForTrue  ( ( Functions.Not( DEVICEISOFFLINE  .Value ))  ) ) 
					{
					__context__.SourceCodeLine = 164;
					VOLUMEOUT . Value = (ushort) ( VOLUMEOUT  .Value ) ; 
					__context__.SourceCodeLine = 165;
					MUTEOUT . Value = (ushort) ( MUTEOUT  .Value ) ; 
					}
				
				
			}
			finally { ObjectFinallyHandler(); }
		}
		
		
		/// <summary>
		/// Publishes the zone name reported by the client on PLAYERNAME and prints it.
		/// </summary>
		public void CURRENTZONEEVENTHANDLER (  object __sender__, LodeMediaPlayerDriver.CurrentZoneEventArgs E )
		{
			LodeMediaPlayerDriver.LodeClient client = (LodeMediaPlayerDriver.LodeClient)__sender__;
			try
			{
				SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
				
				
				__context__.SourceCodeLine = 171;
				PLAYERNAME  .UpdateValue ( E . zone  ) ; 
				__context__.SourceCodeLine = 172;
				Print ( "Setting player name {0} \r\n" , E . zone ) ; 
				
				
			}
			finally { ObjectFinallyHandler(); }
		}
		
		
		/// <summary>
		/// A volume of "-1" marks a fixed-volume player. In that case only ISVARIABLEVOLUME is
		/// cleared and VOLUMEOUT keeps its last value. Otherwise the 0–100 text is scaled by 655,
		/// so "50" gives 32750 and "100" gives 65500, not 65535.
		/// </summary>
		public void VOLUMEEVENTHANDLER (  object __sender__, LodeMediaPlayerDriver.VolumeEventArgs E )
		{
			LodeMediaPlayerDriver.LodeClient client = (LodeMediaPlayerDriver.LodeClient)__sender__;
			try
			{
				SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
				
				
				__context__.SourceCodeLine = 177;
				if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( E . volume == "-1" ))  ) ) 
					{
					__context__.SourceCodeLine = 179;
					ISVARIABLEVOLUME . Value = (int) ( 0 ) ; 
					}
				
				else 
					{
					__context__.SourceCodeLine = 183;
					ISVARIABLEVOLUME . Value = (int) ( 1 ) ; 
					__context__.SourceCodeLine = 184;
					VOLUMEOUT . Value = (ushort) ( (Functions.Atoi( E . volume ) * 655) ) ; 
					}
				
				
			}
			finally { ObjectFinallyHandler(); }
		}
		
		
		/// <summary>
		/// Copies the reported mute state to MUTEOUT. MUTEIN_OnPush_0 reads it back to decide which
		/// way to toggle.
		/// </summary>
		public void MUTEEVENTHANDLER (  object __sender__, LodeMediaPlayerDriver.MuteEventArgs E )
		{
			LodeMediaPlayerDriver.LodeClient client = (LodeMediaPlayerDriver.LodeClient)__sender__;
			try
			{
				SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
				
				
				__context__.SourceCodeLine = 190;
				MUTEOUT . Value = (ushort) ( E . state ) ; 
				
				
			}
			finally { ObjectFinallyHandler(); }
		}
		
		
		/// <summary>
		/// Finds where this module's ZONENAME sits in the zone list. A matching top-level zone
		/// makes it a master with an empty master name. A match among a zone's children makes it a
		/// slave whose master name is that parent zone. If there is no match, both outputs keep
		/// their old values, and later matches in the list override earlier ones.
		/// </summary>
		public void ZONESEVENTHANDLER (  object __sender__, LodeMediaPlayerDriver.ZonesEventArgs E )
		{
			LodeMediaPlayerDriver.LodeClient client = (LodeMediaPlayerDriver.LodeClient)__sender__;
			ushort i = 0;
			ushort j = 0;
			
			LodeMediaPlayerDriver.ZonesEventArgs localZones;
			localZones  = new LodeMediaPlayerDriver.ZonesEventArgs();
			
			try
			{
				SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
				
				
				
				__context__.SourceCodeLine = 200;
				localZones = E; 
				__context__.SourceCodeLine = 202;
				// Guards the ushort end bound: size() - 1 on an empty list would wrap to 65535.
				if ( localZones.size() > 0 )
					{
					ushort __FN_FORSTART_VAL__1 = (ushort) ( 0 ) ;
					ushort __FN_FOREND_VAL__1 = (ushort)( localZones.size() - 1 );
					int __FN_FORSTEP_VAL__1 = (int)1; 
					// The step is fixed at +1, so only the first branch of the condition ever
					// applies. The loop runs i from 0 to size()-1 inclusive.
					for ( i  = __FN_FORSTART_VAL__1; (__FN_FORSTEP_VAL__1 > 0)  ? ( (i  >= __FN_FORSTART_VAL__1) && (i  <= __FN_FOREND_VAL__1) ) : ( (i  <= __FN_FORSTART_VAL__1) && (i  >= __FN_FOREND_VAL__1) ) ; i  += (ushort)__FN_FORSTEP_VAL__1) 
						{
						__context__.SourceCodeLine = 204;
						if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( ZONENAME == localZones.zones[i] .name ))  ) ) 
							{
							__context__.SourceCodeLine = 206;
							ISMASTER . Value = (int) ( 1 ) ; 
							__context__.SourceCodeLine = 207;
							PLAYERMASTERNAME  .UpdateValue ( ""  ) ; 
							}
						
						__context__.SourceCodeLine = 210;
						// The same guard applies per zone, because the child loop's ushort bound
						// is size() - 1 of that zone.
						if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( localZones.zones[i] .size() > 0 ))  ) ) 
							{
							__context__.SourceCodeLine = 212;
							ushort __FN_FORSTART_VAL__2 = (ushort) ( 0 ) ;
							ushort __FN_FOREND_VAL__2 = (ushort)( localZones.zones[i] .size() - 1 );
							int __FN_FORSTEP_VAL__2 = (int)1; 
							for ( j  = __FN_FORSTART_VAL__2; (__FN_FORSTEP_VAL__2 > 0)  ? ( (j  >= __FN_FORSTART_VAL__2) && (j  <= __FN_FOREND_VAL__2) ) : ( (j  <= __FN_FORSTART_VAL__2) && (j  >= __FN_FOREND_VAL__2) ) ; j  += (ushort)__FN_FORSTEP_VAL__2) 
								{
								__context__.SourceCodeLine = 214;
								if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( ZONENAME == localZones.zones[i] .children[j] .name ))  ) ) 
									{
									__context__.SourceCodeLine = 216;
									ISMASTER . Value = (int) ( 0 ) ; 
									__context__.SourceCodeLine = 217;
									PLAYERMASTERNAME  .UpdateValue ( localZones.zones[i] .name  ) ; 
									}
								
								__context__.SourceCodeLine = 212;
								}
							
							}
						
						__context__.SourceCodeLine = 202;
						}
					}
				
				
			}
			finally { ObjectFinallyHandler(); }
		}
		
		
		/// <summary>
		/// Startup order matters: the delegate is registered first, then LC is taken from the
		/// player, then events are subscribed, and only after that is the player initialized. This
		/// way events and messages raised during Initialize already have handlers. Each
		/// subscription is made under the shared static lock.
		/// </summary>
		public override object FunctionMain (  object __obj__ ) 
		
			{
			try
			{
				SplusExecutionContext __context__ = SplusFunctionMainStartCode();
				
				__context__.SourceCodeLine = 230;
				Print ( "Initialising Lode Driver." ) ; 
				__context__.SourceCodeLine = 231;
				REGDELEGATES (  __context__  ) ; 
				__context__.SourceCodeLine = 232;
				// From this point LC is the player's own client. The instance made in
				// LogosSimplSharpInitialize is no longer referenced by this module.
				LC = (LodeMediaPlayerDriver.LodeClient)MP.lodeClient; 
				__context__.SourceCodeLine = 233;
				g_criticalSection.Enter();
				try { LC . fireTrackChangedEvent += new LodeMediaPlayerDriver .LodeClient. TrackChangedHandler ( TRACKEVENTHANDLER ) ; }
				finally { g_criticalSection.Leave(); }
				;
				__context__.SourceCodeLine = 234;
				g_criticalSection.Enter();
				try { LC . fireConnetionChangedEvent += new LodeMediaPlayerDriver .LodeClient. ConnectionChangedHandler ( CONNECTIONEVENTHANDLER ) ; }
				finally { g_criticalSection.Leave(); }
				;
				__context__.SourceCodeLine = 235;
				g_criticalSection.Enter();
				try { LC . fireCurrentZoneChangedEvent += new LodeMediaPlayerDriver .LodeClient. CurrentZoneChangedHandler ( CURRENTZONEEVENTHANDLER ) ; }
				finally { g_criticalSection.Leave(); }
				;
				__context__.SourceCodeLine = 236;
				g_criticalSection.Enter();
				try { LC . fireVolumeChangedEvent += new LodeMediaPlayerDriver .LodeClient. VolumeChangedHandler ( VOLUMEEVENTHANDLER ) ; }
				finally { g_criticalSection.Leave(); }
				;
				__context__.SourceCodeLine = 237;
				g_criticalSection.Enter();
				try { LC . fireMuteChangedEvent += new LodeMediaPlayerDriver .LodeClient. MuteChangedHandler ( MUTEEVENTHANDLER ) ; }
				finally { g_criticalSection.Leave(); }
				;
				__context__.SourceCodeLine = 238;
				g_criticalSection.Enter();
				try { LC . fireZonesChangedEvent += new LodeMediaPlayerDriver .LodeClient. ZonesChangedHandler ( ZONESEVENTHANDLER ) ; }
				finally { g_criticalSection.Leave(); }
				;
				__context__.SourceCodeLine = 241;
				// A negative result from WaitForInitializationComplete means the S+ side is not
				// ready. The method then schedules the named wait with a time of 1000 and returns,
				// and the callback finishes initialization later. Otherwise FINISHINITIALIZATION
				// runs at once, so on each path Initialize is called once.
				if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( WaitForInitializationComplete ( ) < 0 ))  ) ) 
					{
					__context__.SourceCodeLine = 243;
					CreateWait ( "__SPLS_TMPVAR__WAITLABEL_0__" , 1000 , __SPLS_TMPVAR__WAITLABEL_0___Callback ) ;
					__context__.SourceCodeLine = 247;
					return  __obj__ ; 
					}
				
				__context__.SourceCodeLine = 250;
				FINISHINITIALIZATION (  __context__  ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler(); }
			return __obj__;
			
		}
		
		
		/// <summary>
		/// Wait callback. It removes its wait from the list before calling FINISHINITIALIZATION, so
		/// it does not run again.
		/// </summary>
		public void __SPLS_TMPVAR__WAITLABEL_0___CallbackFn( object stateInfo )
		
			{
			try
			{
				Wait __LocalWait__ = (Wait)stateInfo;
				SplusExecutionContext __context__ = SplusThreadStartCode(__LocalWait__);
				__LocalWait__.RemoveFromList();
				
					__context__.SourceCodeLine = 245;
					FINISHINITIALIZATION (  __context__  ) ; 
				
				
			}
			catch(Exception e) { ObjectCatchHandler(e); }
			finally { ObjectFinallyHandler(); }
			
		}
		
		
		/// <summary>
		/// Creates each signal object with its index and registers it in the list for its kind,
		/// then binds input handlers. Push handlers react to rising edges, and OnSerialChange and
		/// OnAnalogChange handlers react to every new value. String inputs hold up to 255
		/// characters, except ADDZONE, which holds 50.
		/// </summary>
		public override void LogosSplusInitialize()
		{
			SocketInfo __socketinfo__ = new SocketInfo( 1, this );
			InitialParametersClass.ResolveHostName = __socketinfo__.ResolveHostName;
			// This module keeps nothing in its non-volatile structure. The structure is still
			// created and assigned to NVRAM at the end.
			_SplusNVRAM = new SplusNVRAM( this );
			
			MUTEIN = new Crestron.Logos.SplusObjects.DigitalInput( MUTEIN__DigitalInput__, this );
			m_DigitalInputList.Add( MUTEIN__DigitalInput__, MUTEIN );
			
			REFRESH = new Crestron.Logos.SplusObjects.DigitalInput( REFRESH__DigitalInput__, this );
			m_DigitalInputList.Add( REFRESH__DigitalInput__, REFRESH );
			
			VOLUMEUP = new Crestron.Logos.SplusObjects.DigitalInput( VOLUMEUP__DigitalInput__, this );
			m_DigitalInputList.Add( VOLUMEUP__DigitalInput__, VOLUMEUP );
			
			VOLUMEDOWN = new Crestron.Logos.SplusObjects.DigitalInput( VOLUMEDOWN__DigitalInput__, this );
			m_DigitalInputList.Add( VOLUMEDOWN__DigitalInput__, VOLUMEDOWN );
			
			REMOVEFROMMASTER = new Crestron.Logos.SplusObjects.DigitalInput( REMOVEFROMMASTER__DigitalInput__, this );
			m_DigitalInputList.Add( REMOVEFROMMASTER__DigitalInput__, REMOVEFROMMASTER );
			
			DEVICEISOFFLINE = new Crestron.Logos.SplusObjects.DigitalOutput( DEVICEISOFFLINE__DigitalOutput__, this );
			m_DigitalOutputList.Add( DEVICEISOFFLINE__DigitalOutput__, DEVICEISOFFLINE );
			
			ISVARIABLEVOLUME = new Crestron.Logos.SplusObjects.DigitalOutput( ISVARIABLEVOLUME__DigitalOutput__, this );
			m_DigitalOutputList.Add( ISVARIABLEVOLUME__DigitalOutput__, ISVARIABLEVOLUME );
			
			ISMASTER = new Crestron.Logos.SplusObjects.DigitalOutput( ISMASTER__DigitalOutput__, this );
			m_DigitalOutputList.Add( ISMASTER__DigitalOutput__, ISMASTER );
			
			ETHERNETADAPTERID = new Crestron.Logos.SplusObjects.AnalogInput( ETHERNETADAPTERID__AnalogSerialInput__, this );
			m_AnalogInputList.Add( ETHERNETADAPTERID__AnalogSerialInput__, ETHERNETADAPTERID );
			
			CIP_PORT = new Crestron.Logos.SplusObjects.AnalogInput( CIP_PORT__AnalogSerialInput__, this );
			m_AnalogInputList.Add( CIP_PORT__AnalogSerialInput__, CIP_PORT );
			
			VOLUMEIN = new Crestron.Logos.SplusObjects.AnalogInput( VOLUMEIN__AnalogSerialInput__, this );
			m_AnalogInputList.Add( VOLUMEIN__AnalogSerialInput__, VOLUMEIN );
			
			VOLUMEOUT = new Crestron.Logos.SplusObjects.AnalogOutput( VOLUMEOUT__AnalogSerialOutput__, this );
			m_AnalogOutputList.Add( VOLUMEOUT__AnalogSerialOutput__, VOLUMEOUT );
			
			MUTEOUT = new Crestron.Logos.SplusObjects.AnalogOutput( MUTEOUT__AnalogSerialOutput__, this );
			m_AnalogOutputList.Add( MUTEOUT__AnalogSerialOutput__, MUTEOUT );
			
			FROM_MEDIA_PLAYER = new Crestron.Logos.SplusObjects.StringInput( FROM_MEDIA_PLAYER__AnalogSerialInput__, 255, this );
			m_StringInputList.Add( FROM_MEDIA_PLAYER__AnalogSerialInput__, FROM_MEDIA_PLAYER );
			
			APICOMMAND = new Crestron.Logos.SplusObjects.StringInput( APICOMMAND__AnalogSerialInput__, 255, this );
			m_StringInputList.Add( APICOMMAND__AnalogSerialInput__, APICOMMAND );
			
			ADDZONE = new Crestron.Logos.SplusObjects.StringInput( ADDZONE__AnalogSerialInput__, 50, this );
			m_StringInputList.Add( ADDZONE__AnalogSerialInput__, ADDZONE );
			
			TOMEDIAPLAYER = new Crestron.Logos.SplusObjects.StringOutput( TOMEDIAPLAYER__AnalogSerialOutput__, this );
			m_StringOutputList.Add( TOMEDIAPLAYER__AnalogSerialOutput__, TOMEDIAPLAYER );
			
			BLUREDBACKGROUDURL = new Crestron.Logos.SplusObjects.StringOutput( BLUREDBACKGROUDURL__AnalogSerialOutput__, this );
			m_StringOutputList.Add( BLUREDBACKGROUDURL__AnalogSerialOutput__, BLUREDBACKGROUDURL );
			
			PLAYERNAME = new Crestron.Logos.SplusObjects.StringOutput( PLAYERNAME__AnalogSerialOutput__, this );
			m_StringOutputList.Add( PLAYERNAME__AnalogSerialOutput__, PLAYERNAME );
			
			PLAYERMASTERNAME = new Crestron.Logos.SplusObjects.StringOutput( PLAYERMASTERNAME__AnalogSerialOutput__, this );
			m_StringOutputList.Add( PLAYERMASTERNAME__AnalogSerialOutput__, PLAYERMASTERNAME );
			
			CURRENTTRACK = new Crestron.Logos.SplusObjects.StringOutput( CURRENTTRACK__AnalogSerialOutput__, this );
			m_StringOutputList.Add( CURRENTTRACK__AnalogSerialOutput__, CURRENTTRACK );
			
			CURRENTALBUMART = new Crestron.Logos.SplusObjects.StringOutput( CURRENTALBUMART__AnalogSerialOutput__, this );
			m_StringOutputList.Add( CURRENTALBUMART__AnalogSerialOutput__, CURRENTALBUMART );
			
			LODEIPADDRESS = new Crestron.Logos.SplusObjects.StringParameter( LODEIPADDRESS__Parameter__, this );
			m_ParameterList.Add( LODEIPADDRESS__Parameter__, LODEIPADDRESS );
			
			LODEPORT = new Crestron.Logos.SplusObjects.StringParameter( LODEPORT__Parameter__, this );
			m_ParameterList.Add( LODEPORT__Parameter__, LODEPORT );
			
			ZONENAME = new Crestron.Logos.SplusObjects.StringParameter( ZONENAME__Parameter__, this );
			m_ParameterList.Add( ZONENAME__Parameter__, ZONENAME );
			
			
			// Must exist before FunctionMain can call CreateWait with it.
			__SPLS_TMPVAR__WAITLABEL_0___Callback = new WaitFunction( __SPLS_TMPVAR__WAITLABEL_0___CallbackFn );
			
			MUTEIN.OnDigitalPush.Add( new InputChangeHandlerWrapper( MUTEIN_OnPush_0, false ) );
			REFRESH.OnDigitalPush.Add( new InputChangeHandlerWrapper( REFRESH_OnPush_1, false ) );
			VOLUMEUP.OnDigitalPush.Add( new InputChangeHandlerWrapper( VOLUMEUP_OnPush_2, false ) );
			VOLUMEDOWN.OnDigitalPush.Add( new InputChangeHandlerWrapper( VOLUMEDOWN_OnPush_3, false ) );
			REMOVEFROMMASTER.OnDigitalPush.Add( new InputChangeHandlerWrapper( REMOVEFROMMASTER_OnPush_4, false ) );
			ADDZONE.OnSerialChange.Add( new InputChangeHandlerWrapper( ADDZONE_OnChange_5, false ) );
			VOLUMEIN.OnAnalogChange.Add( new InputChangeHandlerWrapper( VOLUMEIN_OnChange_6, false ) );
			FROM_MEDIA_PLAYER.OnSerialChange.Add( new InputChangeHandlerWrapper( FROM_MEDIA_PLAYER_OnChange_7, false ) );
			APICOMMAND.OnSerialChange.Add( new InputChangeHandlerWrapper( APICOMMAND_OnChange_8, false ) );
			_SplusNVRAM.PopulateCustomAttributeList( true );
			
			NVRAM = _SplusNVRAM;
		}
		
		/// <summary>
		/// Creates the player and a standalone client. FunctionMain later replaces LC with
		/// MP.lodeClient.
		/// </summary>
		public override void LogosSimplSharpInitialize()
		{
			MP = new LodeMediaPlayerDriver.LodeMediaPlayer();
			LC = new LodeMediaPlayerDriver.LodeClient();
			
			
		}
		
		public UserModuleClass_LODE_MEDIA_PLAYER_DRIVER_1_5_2 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
		
		
		/// <summary>
		/// Returns 1 for a null reference and 0 otherwise, which gives S+ code an integer test.
		/// </summary>
		public int IsNull( object obj ){ return (obj == null) ? 1 : 0; }
		
		/// <summary>
		/// Empty persistent-storage structure. No fields are declared, so nothing is saved across
		/// restarts.
		/// </summary>
		[SplusStructAttribute(-1, true, false)]
		public class SplusNVRAM : SplusStructureBase
		{
			
			public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
			
			
		}
		
		/// <summary>
		/// Wraps CEvent so that Reset, Set and Wait return 1 or 0 instead of bool. Wait returns 1
		/// only when the event is signalled within timeOutInMs.
		/// </summary>
		public class __CEvent__ : CEvent
		{
			public __CEvent__() {}
			public void Close() { base.Close(); }
			public int Reset() { return base.Reset() ? 1 : 0; }
			public int Set() { return base.Set() ? 1 : 0; }
			public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
		}
		/// <summary>
		/// Wraps CMutex so that WaitForMutex returns 1 on success and 0 otherwise.
		/// </summary>
		public class __CMutex__ : CMutex
		{
			public __CMutex__() {}
			public void Close() { base.Close(); }
			public void ReleaseMutex() { base.ReleaseMutex(); }
			public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
		}
	}
}
