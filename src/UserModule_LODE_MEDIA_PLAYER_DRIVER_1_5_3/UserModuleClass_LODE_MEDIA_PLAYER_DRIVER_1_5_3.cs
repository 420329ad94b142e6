/*
 * Connects this module's signals to a LodeMediaPlayer object and the LodeClient it holds. Button
 * presses, analog levels and serial strings become calls on those two objects, and their events
 * come back as output signals. LogosSplusInitialize builds and registers the signals and attaches
 * the input handlers, and LogosSimplSharpInitialize creates the two driver objects. FunctionMain
 * then points LC at MP's own client, subscribes six client events and calls MP.Initialize once the
 * module's inputs are ready, either directly or from a one-shot wait. Raw strings loop through the
 * module: MP's MessageOut leaves on TOMEDIAPLAYER, and FROM_MEDIA_PLAYER is fed to MP.MessageIn,
 * while volume is 0 to 65535 on the signals and scaled by 655 toward the driver.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using Crestron.Logos.SplusObjects;
using Crestron.Logos.SplusLibrary;
using LodeMediaPlayerDriver;

namespace UserModule_LODE_MEDIA_PLAYER_DRIVER_1_5_3
{
    /// <summary>
    /// Module instance that holds every signal plus the MP and LC driver objects. All handlers
    /// below read and write these shared fields.
    /// </summary>
    public class UserModuleClass_LODE_MEDIA_PLAYER_DRIVER_1_5_3 : SplusObject
    {
        /// <summary>
        /// Static, so one lock is shared by every instance of this module class in the program.
        /// FunctionMain takes it around each event subscription on LC.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        /// <summary>
        /// Signal indexes are numbered from 0 within each group. Analog and string inputs share one
        /// numbering (0 to 5), digital inputs and outputs each have their own, analog and string
        /// outputs share 0 to 7, and parameters start at 10. Each value is the key its signal is
        /// registered under in LogosSplusInitialize, so numbers must stay unique within their list.
        /// </summary>
        const uint ETHERNETADAPTERID__AnalogSerialInput__ = 0;
        const uint CIP_PORT__AnalogSerialInput__ = 1;
        const uint FROM_MEDIA_PLAYER__AnalogSerialInput__ = 2;
        const uint APICOMMAND__AnalogSerialInput__ = 3;
        const uint ADDZONE__AnalogSerialInput__ = 4;
        const uint VOLUMEIN__AnalogSerialInput__ = 5;
        const uint MUTEIN__DigitalInput__ = 0;
        const uint REFRESH__DigitalInput__ = 1;
        const uint CONNECT__DigitalInput__ = 2;
        const uint VOLUMEUP__DigitalInput__ = 3;
        const uint VOLUMEDOWN__DigitalInput__ = 4;
        const uint REMOVEFROMMASTER__DigitalInput__ = 5;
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
        
        /// <summary>
        /// Read as a ushort when MP.Initialize is called, so it must hold its final value before
        /// FINISHINITIALIZATION runs.
        /// </summary>
        Crestron.Logos.SplusObjects.AnalogInput ETHERNETADAPTERID;
        Crestron.Logos.SplusObjects.AnalogInput CIP_PORT;
        Crestron.Logos.SplusObjects.StringInput FROM_MEDIA_PLAYER;
        Crestron.Logos.SplusObjects.StringInput APICOMMAND;
        Crestron.Logos.SplusObjects.StringInput ADDZONE;
        Crestron.Logos.SplusObjects.AnalogInput VOLUMEIN;
        Crestron.Logos.SplusObjects.DigitalInput MUTEIN;
        Crestron.Logos.SplusObjects.DigitalInput REFRESH;
        Crestron.Logos.SplusObjects.DigitalInput CONNECT;
        Crestron.Logos.SplusObjects.DigitalInput VOLUMEUP;
        Crestron.Logos.SplusObjects.DigitalInput VOLUMEDOWN;
        Crestron.Logos.SplusObjects.DigitalInput REMOVEFROMMASTER;
        /// <summary>
        /// Driven from the connection event: 1 while the client reports it is not connected.
        /// </summary>
        Crestron.Logos.SplusObjects.DigitalOutput DEVICEISOFFLINE;
        /// <summary>
        /// 0 when the player reports its volume as "-1", 1 for any other volume report.
        /// </summary>
        Crestron.Logos.SplusObjects.DigitalOutput ISVARIABLEVOLUME;
        /// <summary>
        /// Set by ZONESEVENTHANDLER when ZONENAME is found in the zone list, either as a top-level
        /// zone (1) or as a child (0).
        /// </summary>
        Crestron.Logos.SplusObjects.DigitalOutput ISMASTER;
        Crestron.Logos.SplusObjects.StringOutput TOMEDIAPLAYER;
        Crestron.Logos.SplusObjects.StringOutput BLUREDBACKGROUDURL;
        Crestron.Logos.SplusObjects.StringOutput PLAYERNAME;
        Crestron.Logos.SplusObjects.StringOutput PLAYERMASTERNAME;
        Crestron.Logos.SplusObjects.StringOutput CURRENTTRACK;
        Crestron.Logos.SplusObjects.StringOutput CURRENTALBUMART;
        /// <summary>
        /// Volume feedback on a 0 to 65535 scale. VOLUMEEVENTHANDLER writes it, and the volume up
        /// and down handlers read it as the current level.
        /// </summary>
        Crestron.Logos.SplusObjects.AnalogOutput VOLUMEOUT;
        /// <summary>
        /// Mute feedback copied from the mute event's state. MUTEIN_OnPush_0 reads it to decide
        /// which way to toggle.
        /// </summary>
        Crestron.Logos.SplusObjects.AnalogOutput MUTEOUT;
        Crestron.Logos.SplusObjects.StringParameter LODEIPADDRESS;
        Crestron.Logos.SplusObjects.StringParameter LODEPORT;
        Crestron.Logos.SplusObjects.StringParameter ZONENAME;
        /// <summary>
        /// Created in LogosSimplSharpInitialize. It takes raw strings, volume and mute commands,
        /// and owns the client that LC is set to in FunctionMain.
        /// </summary>
        LodeMediaPlayerDriver.LodeMediaPlayer MP;
        /// <summary>
        /// After FunctionMain runs, this is MP's own client, so volume steps, zone changes and API
        /// commands, and all six subscribed events, go through the same client MP uses.
        /// </summary>
        LodeMediaPlayerDriver.LodeClient LC;
        /// <summary>
        /// Callback for the one-shot wait FunctionMain creates when the module's inputs are not yet
        /// ready. It is bound to __SPLS_TMPVAR__WAITLABEL_4___CallbackFn in LogosSplusInitialize.
        /// </summary>
        private WaitFunction __SPLS_TMPVAR__WAITLABEL_4___Callback;
        private SplusNVRAM _SplusNVRAM;
        
        /// <summary>
        /// Runs from FunctionMain before FINISHINITIALIZATION, so MP's outgoing string delegate
        /// points at SENDSTREAM before MP is initialized.
        /// </summary>
        private  void REGDELEGATES (  SplusExecutionContext __context__ ) 
            { 
            //Function to register the delegates to fire the events. 
            __context__.SourceCodeLine = 67;
            MP . MessageOut = SENDSTREAM;
            
            
            }
            
        /// <summary>
        /// Takes the CIP port and adapter id from analog inputs and the address, port and zone name
        /// from string parameters. FunctionMain only calls it once initialization is complete, or
        /// defers it to the wait callback, so the values passed are the settled ones.
        /// </summary>
        private void FINISHINITIALIZATION (  SplusExecutionContext __context__ ) 
            { 
            // Function will be called once the variables have been set and the EIP port has been allocated. 
            
            __context__.SourceCodeLine = 72;
            // The third argument is a fixed 0. The IP address, port and zone name go to MP as
            // text, not parsed here.
            MP.Initialize ( (ushort)( CIP_PORT  .UshortValue ), (ushort)( ETHERNETADAPTERID  .UshortValue ), (ushort)( 0 ), LODEIPADDRESS  .ToString() , LODEPORT  .ToString() , ZONENAME  .ToString() ) ; 
            
            
            }
            
        /// <summary>
        /// Target of MP.MessageOut. It is called from the driver's side, not from a signal, which
        /// is why it starts its context with the SIMPL# delegate variant.
        /// </summary>
        public void SENDSTREAM ( SimplSharpString STREAMOUT ) 
            { 
            // Links the Media Player class delegate output to the string output
            
            CrestronString LOCALOUT;
            // ASCII buffer sized for 255 characters, matching the size given to the string inputs
            // that carry raw traffic.
            LOCALOUT  = new CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingASCII, 255, this );
            
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                __context__.SourceCodeLine = 78;
                LOCALOUT  .UpdateValue ( ((STREAMOUT  ).ToString ()  ) ) ; 
                __context__.SourceCodeLine = 79;
                // The text is printed before it is written, so the console shows each outgoing
                // string even if nothing listens on TOMEDIAPLAYER.
                Print ( "Receiving string from server {0} \r\n", LOCALOUT ) ; 
                __context__.SourceCodeLine = 80;
                TOMEDIAPLAYER  .UpdateValue ( LOCALOUT  ) ; 
            }
            
            finally { ObjectFinallyHandler( ); }
            }
            
        /// <summary>
        /// Toggles mute on each rising edge. The new state is the logical opposite of the current
        /// MUTEOUT feedback, so the toggle depends on that feedback having been updated by
        /// MUTEEVENTHANDLER.
        /// </summary>
        object MUTEIN_OnPush_0 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            try
            {
                #region FUNCTION CODE
                __context__.SourceCodeLine = 85;
                // Example: MUTEOUT at 0 sends mute(1), and any nonzero MUTEOUT sends mute(0).
                MP . mute ( Functions.Not( MUTEOUT  .Value ) ) ; 
                
                #endregion
            }
            
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    
        /// <summary>
        /// Refresh and Connect both reconnect to the server, so either input can be used to
        /// re-establish the session.
        /// </summary>
        object REFRESH_OnPush_1 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            try
            {
                #region FUNCTION CODE
                __context__.SourceCodeLine = 90;
                MP . connectToServer ( ) ; 
                
                #endregion
            }
            
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    
        /// <summary>
        /// Same action as REFRESH_OnPush_1: asks MP to connect to the server.
        /// </summary>
        object CONNECT_OnPush_2 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            try
            {
                #region FUNCTION CODE
                __context__.SourceCodeLine = 95;
                MP . connectToServer ( ) ; 
                
                #endregion
            }
            
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    
        /// <summary>
        /// Steps volume up by 3276 on the 0 to 65535 scale, about 5 percent, then converts to the 0
        /// to 100 scale and sends it through LC. The step starts from VOLUMEOUT, so repeated
        /// presses only climb as fast as volume feedback returns.
        /// </summary>
        object VOLUMEUP_OnPush_3 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            ushort LOCALVOL = 0;
            
            try
            {
                #region FUNCTION CODE
                __context__.SourceCodeLine = 103;
                // The sum is computed as int, so a value above 65535 is seen here rather than
                // wrapping. Example: VOLUMEOUT 63000 gives 66276, which is capped to 65535.
                if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( VOLUMEOUT  .Value + 3276 > 65535 ) )  ) ) 
                    { 
                    __context__.SourceCodeLine = 105;
                    LOCALVOL = (ushort) ( 65535 ) ; 
                    } 
                
                else 
                    { 
                    __context__.SourceCodeLine = 109;
                    LOCALVOL = (ushort) ( (VOLUMEOUT  .Value + 3276) ) ; 
                    } 
                
                __context__.SourceCodeLine = 112;
                // Integer division by 655 maps 65535 to 100. Example: VOLUMEOUT 32750 plus 3276 is
                // 36026, and 36026 / 655 gives 55.
                LOCALVOL = (ushort) ( (LOCALVOL / 655) ) ; 
                __context__.SourceCodeLine = 113;
                // This step goes to LC.setVolume, while the analog VOLUMEIN path goes to
                // MP.setVolume.
                LC . setVolume (  (ushort) ( LOCALVOL ) ) ; 
                
                #endregion
            }
            
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    
        /// <summary>
        /// Steps volume down by 3276 on the 0 to 65535 scale, floored at 0, then converts to 0 to
        /// 100 and sends it through LC.
        /// </summary>
        object VOLUMEDOWN_OnPush_4 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            ushort LOCALVOL = 0;
            
            try
            {
                #region FUNCTION CODE
                __context__.SourceCodeLine = 120;
                // Tested before subtracting because the result is cast to ushort. Any level below
                // 3276 goes straight to 0.
                if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( VOLUMEOUT  .Value < 3276 ) )  ) ) 
                    { 
                    __context__.SourceCodeLine = 122;
                    LOCALVOL = (ushort) ( 0 ) ; 
                    } 
                
                else 
                    { 
                    __context__.SourceCodeLine = 126;
                    LOCALVOL = (ushort) ( (VOLUMEOUT  .Value - 3276) ) ; 
                    } 
                
                __context__.SourceCodeLine = 129;
                // Example: VOLUMEOUT 32750 minus 3276 is 29474, and 29474 / 655 gives 44. A start
                // of 3000 gives 0.
                LOCALVOL = (ushort) ( (LOCALVOL / 655) ) ; 
                __context__.SourceCodeLine = 130;
                LC . setVolume (  (ushort) ( LOCALVOL ) ) ; 
                
                #endregion
            }
            
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    
        /// <summary>
        /// Asks the client to remove this module's own zone, named by the ZONENAME parameter, from
        /// its master.
        /// </summary>
        object REMOVEFROMMASTER_OnPush_5 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            try
            {
                #region FUNCTION CODE
                __context__.SourceCodeLine = 135;
                LC . removeZone ( ZONENAME  .ToString()) ; 
                
                #endregion
            }
            
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    
        /// <summary>
        /// Fires whenever the ADDZONE string changes (50 characters at most) and passes the whole
        /// string to LC.addZone as the zone to add.
        /// </summary>
        object ADDZONE_OnChange_6 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            try
            {
                #region FUNCTION CODE
                __context__.SourceCodeLine = 140;
                LC . addZone ( ADDZONE  .ToString()) ; 
                
                #endregion
            }
            
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    
        /// <summary>
        /// Converts a 0 to 65535 level to 0 to 100 by integer division. Example: 32767 gives 50,
        /// and 65535 gives 100.
        /// </summary>
        object VOLUMEIN_OnChange_7 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            try
            {
                #region FUNCTION CODE
                __context__.SourceCodeLine = 145;
                MP . setVolume (  (ushort) ( (VOLUMEIN  .UshortValue / 655) ) ) ; 
                
                #endregion
            }
            
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    
        /// <summary>
        /// Incoming raw traffic from the string input is logged and then handed to MP for parsing.
        /// MP's replies come back out through SENDSTREAM.
        /// </summary>
        object FROM_MEDIA_PLAYER_OnChange_8 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            try
            {
                #region FUNCTION CODE
                __context__.SourceCodeLine = 150;
                Print ( "Sending string to server {0} \r\n", FROM_MEDIA_PLAYER ) ; 
                __context__.SourceCodeLine = 151;
                MP . MessageIn ( FROM_MEDIA_PLAYER  .ToString()) ; 
                
                #endregion
            }
            
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    
        /// <summary>
        /// Passes the full APICOMMAND string (up to 255 characters) to the client unchanged on
        /// every change.
        /// </summary>
        object APICOMMAND_OnChange_9 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            try
            {
                #region FUNCTION CODE
                __context__.SourceCodeLine = 156;
                LC . sendCommand ( APICOMMAND  .ToString()) ; 
                
                #endregion
            }
            
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    
    /// <summary>
    /// Track event: sends the album art address twice, once as is and once with "?blur=true"
    /// appended for the blurred background, plus the title.
    /// </summary>
    public void TRACKEVENTHANDLER ( object __sender__, LodeMediaPlayerDriver.TrackEventArgs E )
        {
        LodeMediaPlayerDriver.LodeClient SENDER = (LodeMediaPlayerDriver.LodeClient)__sender__;
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 161;
            BLUREDBACKGROUDURL  .UpdateValue ( E . albumArt + "?blur=true"  ) ; 
            __context__.SourceCodeLine = 162;
            CURRENTTRACK  .UpdateValue ( E . title  ) ; 
            __context__.SourceCodeLine = 163;
            CURRENTALBUMART  .UpdateValue ( E . albumArt  ) ; 
            }
        
        finally { ObjectFinallyHandler( ); }
        }
        
    /// <summary>
    /// Connection event: drives DEVICEISOFFLINE as the inverse of E.connected. On a connect, it
    /// writes the volume and mute outputs again with the values they already hold.
    /// </summary>
    public void CONNECTIONEVENTHANDLER ( object __sender__, LodeMediaPlayerDriver.ConnectionEventArgs E )
        {
        LodeMediaPlayerDriver.LodeClient SENDER = (LodeMediaPlayerDriver.LodeClient)__sender__;
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 168;
            // Example: connected 1 gives DEVICEISOFFLINE 0, and connected 0 gives DEVICEISOFFLINE
            // 1.
            DEVICEISOFFLINE  .Value = (ushort) ( Functions.Not( E . connected ) ) ; 
            __context__.SourceCodeLine = 169;
            // Tests the output just written, so this branch runs only when the event reports a
            // connection.
            if ( Functions.TestForTrue  ( ( Functions.Not( DEVICEISOFFLINE  .Value ))  ) ) 
                { 
                __context__.SourceCodeLine = 171;
                VOLUMEOUT  .Value = (ushort) ( VOLUMEOUT  .Value ) ; 
                __context__.SourceCodeLine = 172;
                MUTEOUT  .Value = (ushort) ( MUTEOUT  .Value ) ; 
                } 
            
            }
        
        finally { ObjectFinallyHandler( ); }
        }
        
    /// <summary>
    /// Current zone event: publishes the zone name on PLAYERNAME and logs it.
    /// </summary>
    public void CURRENTZONEEVENTHANDLER ( object __sender__, LodeMediaPlayerDriver.CurrentZoneEventArgs E )
        {
        LodeMediaPlayerDriver.LodeClient SENDER = (LodeMediaPlayerDriver.LodeClient)__sender__;
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 178;
            PLAYERNAME  .UpdateValue ( E . zone  ) ; 
            __context__.SourceCodeLine = 179;
            Print ( "Setting player name {0} \r\n", E . zone ) ; 
            }
        
        finally { ObjectFinallyHandler( ); }
        }
        
    /// <summary>
    /// Volume event: E.volume arrives as text. "-1" marks a player whose volume cannot be changed,
    /// and any other value is read as 0 to 100 and scaled to 0 to 65535.
    /// </summary>
    public void VOLUMEEVENTHANDLER ( object __sender__, LodeMediaPlayerDriver.VolumeEventArgs E )
        {
        LodeMediaPlayerDriver.LodeClient SENDER = (LodeMediaPlayerDriver.LodeClient)__sender__;
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 184;
            // For "-1", only ISVARIABLEVOLUME changes, and VOLUMEOUT keeps its last value.
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (E . volume == "-1") )  ) ) 
                { 
                __context__.SourceCodeLine = 186;
                ISVARIABLEVOLUME  .Value = (ushort) ( 0 ) ; 
                } 
            
            else 
                { 
                __context__.SourceCodeLine = 190;
                ISVARIABLEVOLUME  .Value = (ushort) ( 1 ) ; 
                __context__.SourceCodeLine = 191;
                // Example: "50" becomes 32750, and "100" becomes 65500.
                VOLUMEOUT  .Value = (ushort) ( (Functions.Atoi( E . volume ) * 655) ) ; 
                } 
            
            }
        
        finally { ObjectFinallyHandler( ); }
        }
        
    /// <summary>
    /// Mute event: the state is written straight to MUTEOUT as a number, which MUTEIN_OnPush_0
    /// later inverts.
    /// </summary>
    public void MUTEEVENTHANDLER ( object __sender__, LodeMediaPlayerDriver.MuteEventArgs E )
        {
        LodeMediaPlayerDriver.LodeClient SENDER = (LodeMediaPlayerDriver.LodeClient)__sender__;
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 197;
            MUTEOUT  .Value = (ushort) ( E . state ) ; 
            }
        
        finally { ObjectFinallyHandler( ); }
        }
        
    /// <summary>
    /// Zones event: searches every zone and its children for ZONENAME. A top-level match makes this
    /// player master with no master name. A child match makes it a follower and publishes the
    /// parent zone's name. With no match, ISMASTER and PLAYERMASTERNAME keep their previous values.
    /// </summary>
    public void ZONESEVENTHANDLER ( object __sender__, LodeMediaPlayerDriver.ZonesEventArgs E )
        {
        LodeMediaPlayerDriver.LodeClient SENDER = (LodeMediaPlayerDriver.LodeClient)__sender__;
        LodeMediaPlayerDriver.ZonesEventArgs __SPLS_TMPVAR__EXTCALLARG__LOCAL__ARG__0__ = new LodeMediaPlayerDriver.ZonesEventArgs( );
        ushort LOOP = 0;
        ushort SUBZONELOOP = 0;
        
        
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            __context__.SourceCodeLine = 207;
            // Replaces the placeholder built above, so the loops below read the event's own zone
            // list.
            __SPLS_TMPVAR__EXTCALLARG__LOCAL__ARG__0__ = E ; 
            __context__.SourceCodeLine = 209;
            // Guards the loop because the end bound is size minus 1 cast to ushort. An empty list
            // would wrap that bound to 65535.
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( __SPLS_TMPVAR__EXTCALLARG__LOCAL__ARG__0__ . size( ) > 0 ) )  ) ) 
            { 
            // The loop runs LOOP from 0 to size minus 1. The step is fixed at 1, so only the first
            // half of the condition ever applies.
            ushort __FN_FOREND_VAL__1 = (ushort) ( (__SPLS_TMPVAR__EXTCALLARG__LOCAL__ARG__0__ . size( ) - 1) ) ;
            int __FN_FORSTEP_VAL__1 = (int)1; 
            for ( LOOP  = (ushort) ( 0 ) ; (__FN_FORSTEP_VAL__1 > 0)  ? ( (LOOP  >= 0) && (LOOP  <= __FN_FOREND_VAL__1) ) : ( (LOOP  <= 0) && (LOOP  >= __FN_FOREND_VAL__1) ) ; LOOP  += (ushort)__FN_FORSTEP_VAL__1) 
                { 
                __context__.SourceCodeLine = 211;
                // A top-level zone whose name equals ZONENAME means this player is a master.
                // PLAYERMASTERNAME is then cleared to an empty string.
                if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( ZONENAME  .ToString ()  ==__SPLS_TMPVAR__EXTCALLARG__LOCAL__ARG__0__ . zones[ LOOP ] . name ) )  ) ) 
                    { 
                    __context__.SourceCodeLine = 213;
                    ISMASTER  .Value = (ushort) ( 1 ) ; 
                    __context__.SourceCodeLine = 214;
                    PLAYERMASTERNAME  .UpdateValue ( ""  ) ; 
                    } 
                
                __context__.SourceCodeLine = 217;
                // Same guard as above for the child list, so a zone without children skips the
                // inner loop instead of wrapping the bound.
                if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( __SPLS_TMPVAR__EXTCALLARG__LOCAL__ARG__0__ . zones[ LOOP ] . size( ) > 0 ) )  ) ) 
                    { 
                    __context__.SourceCodeLine = 219;
                    ushort __FN_FOREND_VAL__2 = (ushort) ( (__SPLS_TMPVAR__EXTCALLARG__LOCAL__ARG__0__ . zones[ LOOP ] . size( ) - 1) ) ;
                    int __FN_FORSTEP_VAL__2 = (int)1; 
                    for ( SUBZONELOOP  = (ushort) ( 0 ) ; (__FN_FORSTEP_VAL__2 > 0)  ? ( (SUBZONELOOP  >= 0) && (SUBZONELOOP  <= __FN_FOREND_VAL__2) ) : ( (SUBZONELOOP  <= 0) && (SUBZONELOOP  >= __FN_FOREND_VAL__2) ) ; SUBZONELOOP  += (ushort)__FN_FORSTEP_VAL__2) 
                        { 
                        __context__.SourceCodeLine = 221;
                        // When ZONENAME is a child of the current zone, this player follows that
                        // zone. Example: a zone "A" with children "B" and "C", and ZONENAME "C",
                        // give ISMASTER 0 and PLAYERMASTERNAME "A". A later match in the list
                        // overwrites an earlier one.
                        if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( ZONENAME  .ToString ()  ==__SPLS_TMPVAR__EXTCALLARG__LOCAL__ARG__0__ . zones[ LOOP ] . children[ SUBZONELOOP ] . name ) )  ) ) 
                            { 
                            __context__.SourceCodeLine = 223;
                            ISMASTER  .Value = (ushort) ( 0 ) ; 
                            __context__.SourceCodeLine = 224;
                            PLAYERMASTERNAME  .UpdateValue ( __SPLS_TMPVAR__EXTCALLARG__LOCAL__ARG__0__ . zones[ LOOP ] . name  ) ; 
                            } 
                        
                        __context__.SourceCodeLine = 219;
                        } 
                    
                    } 
                
                __context__.SourceCodeLine = 209;
                } 
            } 
            
            }
        
        finally { ObjectFinallyHandler( ); }
        }
        
    /// <summary>
    /// Startup order matters. The outgoing delegate is registered first, then LC is pointed at MP's
    /// client, then the six events are subscribed. Only after that does MP get initialized, now or
    /// from a wait, so no event or string from the driver arrives before a handler is attached.
    /// </summary>
    public override object FunctionMain (  object __obj__ ) 
        { 
        try
        {
            SplusExecutionContext __context__ = SplusFunctionMainStartCode();
            __context__.SourceCodeLine = 237;
            Print ( "Initialising Lode Driver." ) ; 
            __context__.SourceCodeLine = 238;
            REGDELEGATES (  __context__  ) ; 
            __context__.SourceCodeLine = 239;
            // Replaces the LodeClient created in LogosSimplSharpInitialize with the one MP holds,
            // so subscriptions and LC calls target MP's client.
            LC = (LodeMediaPlayerDriver.LodeClient)  ( MP.lodeClient ) ; 
            __context__.SourceCodeLine = 240;
            try
            	{
            	// Each subscription is made inside the shared static lock and released in finally,
            	// so an exception while subscribing still frees the lock.
            	g_criticalSection.Enter();
            	LC.fireTrackChangedEvent+= new LodeMediaPlayerDriver.LodeClient.TrackChangedHandler(TRACKEVENTHANDLER);
            	}
            finally
            	{
            	g_criticalSection.Leave();
            	}
            
            __context__.SourceCodeLine = 241;
            try
            	{
            	g_criticalSection.Enter();
            	LC.fireConnetionChangedEvent+= new LodeMediaPlayerDriver.LodeClient.ConnectionChangedHandler(CONNECTIONEVENTHANDLER);
            	}
            finally
            	{
            	g_criticalSection.Leave();
            	}
            
            __context__.SourceCodeLine = 242;
            try
            	{
            	g_criticalSection.Enter();
            	LC.fireCurrentZoneChangedEvent+= new LodeMediaPlayerDriver.LodeClient.CurrentZoneChangedHandler(CURRENTZONEEVENTHANDLER);
            	}
            finally
            	{
            	g_criticalSection.Leave();
            	}
            
            __context__.SourceCodeLine = 243;
            try
            	{
            	g_criticalSection.Enter();
            	LC.fireVolumeChangedEvent+= new LodeMediaPlayerDriver.LodeClient.VolumeChangedHandler(VOLUMEEVENTHANDLER);
            	}
            finally
            	{
            	g_criticalSection.Leave();
            	}
            
            __context__.SourceCodeLine = 244;
            try
            	{
            	g_criticalSection.Enter();
            	LC.fireMuteChangedEvent+= new LodeMediaPlayerDriver.LodeClient.MuteChangedHandler(MUTEEVENTHANDLER);
            	}
            finally
            	{
            	g_criticalSection.Leave();
            	}
            
            __context__.SourceCodeLine = 245;
            try
            	{
            	g_criticalSection.Enter();
            	LC.fireZonesChangedEvent+= new LodeMediaPlayerDriver.LodeClient.ZonesChangedHandler(ZONESEVENTHANDLER);
            	}
            finally
            	{
            	g_criticalSection.Leave();
            	}
            
            __context__.SourceCodeLine = 248;
            // A negative result means the module's inputs and parameters are not ready yet.
            // Initialization is then deferred instead of using unsettled values.
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( WaitForInitializationComplete ( ) < 0 ))  ) ) 
                { 
                __context__.SourceCodeLine = 250;
                // Schedules a single wait whose callback runs FINISHINITIALIZATION. FunctionMain
                // returns at once, without initializing MP on this path.
                CreateWait ( "__SPLS_TMPVAR__WAITLABEL_4__" , 1000 , __SPLS_TMPVAR__WAITLABEL_4___Callback ) ;
                __context__.SourceCodeLine = 254;
                return __obj__;
                } 
            
            __context__.SourceCodeLine = 257;
            // Reached only when initialization is already complete, so MP is initialized directly
            // here.
            FINISHINITIALIZATION (  __context__  ) ; 
            
            }
            
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( ); }
        return __obj__;
        }
        
    /// <summary>
    /// Wait callback: removes its wait from the module's list before finishing initialization, so
    /// the pending wait is cleared even if MP.Initialize throws.
    /// </summary>
    public void __SPLS_TMPVAR__WAITLABEL_4___CallbackFn( object stateInfo )
    {
        
        try
        {
            Wait __LocalWait__ = (Wait)stateInfo;
            SplusExecutionContext __context__ = SplusThreadStartCode(__LocalWait__);
            __LocalWait__.RemoveFromList();
            
                __context__.SourceCodeLine = 252;
                FINISHINITIALIZATION (  __context__  ) ; 
            
        }
            
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( ); }
    
    }

    /// <summary>
    /// Builds every signal object, registers each under its index constant in the list for its
    /// kind, and attaches the input handlers. String inputs get fixed buffer sizes: 255 for the
    /// raw-traffic and API command inputs, 50 for ADDZONE.
    /// </summary>
    public override void LogosSplusInitialize()
    {
        // Sets up socket support for this module and hands its host-name resolver to the initial
        // parameters.
        SocketInfo __socketinfo__ = new SocketInfo( 1, this );
        InitialParametersClass.ResolveHostName = __socketinfo__.ResolveHostName;
        _SplusNVRAM = new SplusNVRAM( this );
        
        MUTEIN = new Crestron.Logos.SplusObjects.DigitalInput( MUTEIN__DigitalInput__, this );
        m_DigitalInputList.Add( MUTEIN__DigitalInput__, MUTEIN );
        
        REFRESH = new Crestron.Logos.SplusObjects.DigitalInput( REFRESH__DigitalInput__, this );
        m_DigitalInputList.Add( REFRESH__DigitalInput__, REFRESH );
        
        CONNECT = new Crestron.Logos.SplusObjects.DigitalInput( CONNECT__DigitalInput__, this );
        m_DigitalInputList.Add( CONNECT__DigitalInput__, CONNECT );
        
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
        
        
        // Binds the wait callback field before FunctionMain can create the wait that uses it.
        __SPLS_TMPVAR__WAITLABEL_4___Callback = new WaitFunction( __SPLS_TMPVAR__WAITLABEL_4___CallbackFn );
        
        // Digital inputs act on the push (rising edge) only. String and analog inputs act on every
        // change of value.
        MUTEIN.OnDigitalPush.Add( new InputChangeHandlerWrapper( MUTEIN_OnPush_0 , false ) );
        REFRESH.OnDigitalPush.Add( new InputChangeHandlerWrapper( REFRESH_OnPush_1 , false ) );
        CONNECT.OnDigitalPush.Add( new InputChangeHandlerWrapper( CONNECT_OnPush_2 , false ) );
        VOLUMEUP.OnDigitalPush.Add( new InputChangeHandlerWrapper( VOLUMEUP_OnPush_3 , false ) );
        VOLUMEDOWN.OnDigitalPush.Add( new InputChangeHandlerWrapper( VOLUMEDOWN_OnPush_4 , false ) );
        REMOVEFROMMASTER.OnDigitalPush.Add( new InputChangeHandlerWrapper( REMOVEFROMMASTER_OnPush_5 , false ) );
        ADDZONE.OnSerialChange.Add( new InputChangeHandlerWrapper( ADDZONE_OnChange_6 , false ) );
        VOLUMEIN.OnAnalogChange.Add( new InputChangeHandlerWrapper( VOLUMEIN_OnChange_7 , false ) );
        FROM_MEDIA_PLAYER.OnSerialChange.Add( new InputChangeHandlerWrapper( FROM_MEDIA_PLAYER_OnChange_8 , false ) );
        APICOMMAND.OnSerialChange.Add( new InputChangeHandlerWrapper( APICOMMAND_OnChange_9 , false ) );
        // The NVRAM structure declares no fields, so it keeps nothing across restarts for this
        // module.
        _SplusNVRAM.PopulateCustomAttributeList( true );
        
        NVRAM = _SplusNVRAM;
    }
    /// <summary>
    /// Creates the two driver objects. FunctionMain later replaces LC with the client held by MP.
    /// </summary>
    public override void LogosSimplSharpInitialize()
    {
        MP  = new LodeMediaPlayerDriver.LodeMediaPlayer();
        LC  = new LodeMediaPlayerDriver.LodeClient();
        
        
    }
    
    /// <summary>
    /// Passes the instance name, reference id and string encoding to the base class unchanged.
    /// </summary>
    public UserModuleClass_LODE_MEDIA_PLAYER_DRIVER_1_5_3 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
    
    
    /// <summary>
    /// Returns 1 when the object is null and 0 otherwise, using the integer true and false of the
    /// module's calling code.
    /// </summary>
    public int IsNull (  object obj  )
        {
        
        
        if ( Functions.TestForTrue( Functions.BoolToInt( obj == null ) ) )
            return 1;
            
        return 0;
        
        }
        
    
    
    /// <summary>
    /// Empty nonvolatile-storage structure: no fields, so nothing is kept between restarts.
    /// </summary>
    [SplusStructAttribute(-1, true, false)]
    public class SplusNVRAM : SplusStructureBase
    {
    
        public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
        
        
    }
    
    /// <summary>
    /// Wraps CEvent so Reset, Set and Wait return 1 or 0 instead of a bool, for callers that work
    /// in integers.
    /// </summary>
    public class __CEvent__ : CEvent
    {
        public __CEvent__() : base() {}
        public void Close() { base.Close(); }
        
        public int Reset() { return base.Reset() ? 1 : 0; }
        
        public int Set() { return base.Set() ? 1 : 0; }
        
        /// <summary>
        /// Hides the base Wait so a timed wait returns 1 when signalled and 0 when the timeout
        /// passes.
        /// </summary>
        public new int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
        
    
    }
    
    /// <summary>
    /// Wraps CMutex in the same way: WaitForMutex returns 1 or 0, and ReleaseMutex and Close pass
    /// straight through.
    /// </summary>
    public class __CMutex__ : CMutex
    {
        public __CMutex__() : base() {}
        public void Close() { base.Close(); }
        
        
        public void ReleaseMutex() { base.ReleaseMutex(); }
        
        public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
        
    
    }
    
}
}
