using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Timers;
using ASCOM;
using ASCOM.Interface;

using ASCOM.Utilities;
using System.IO;

namespace ASCOM.SeltaVik
{
    //
    // Your driver's DeviceID is ASCOM.SeltaVik.Focuser
    //
    // The Guid attribute sets the CLSID for ASCOM.SeltaVik.Focuser
    // The ClassInterface/None attribute prevents an empty interface called
    // _SeltaVik from being created and used as the [default] interface
    //
    [Guid("64B186C8-E520-4DBD-A579-347F5E5C977A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class Focuser : IFocuser
    {
        /// <summary>
        /// ASCOM DeviceID (COM ProgID) for this driver.
        /// The DeviceID is used by ASCOM applications to load the driver at runtime.
        /// </summary>
        private static string s_csDriverID = "ASCOM.SeltaVik.Focuser";
        /// <summary>
        /// Driver description that displays in the ASCOM Chooser.
        /// </summary>
        private static string s_csDriverDescription = "SeltaVik Focuser";

        public static bool m_Connected = false;
        public static bool m_Moving = false;
        public static int m_Position = 0;

        public static int m_PositionStart = 0;
        public static int m_PositionNow = 0;

        public static bool m_isTempCompEnabled;

        public static int m_MaxIncrement = 0;
        public static int m_MaxStep = 0;
        public static double m_StepSize;
        private int target = 0;
        private int haltoffset = 0;

        public static double tempHistory = 0;
        public static bool usb_Connected = false;
        private double tempCurrent = 0;
        private int lastGoodTemp = 0;
        private int doPrintCount = 0;

        private bool linkDone = false;
        private bool isTempProbePresent;

        // Delegate to allow asynchronous calls
        public delegate void DelegateWithOutParameters();
        public delegate void DelegateWithParameters(bool value);

        public static bool updateTheTemp = false;
        private double theStartTemp;

        public static double m_Stepper_period;
        public static int m_Backlash;
        public static bool m_Usb_led_sense;
        private byte picMajor;

        private readonly SharpUSB usb = new SharpUSB();
        readonly private System.Timers.Timer LogTimer = new System.Timers.Timer();
        readonly private System.Timers.Timer MoveTimer = new System.Timers.Timer();

        /// <summary>
        /// Initializes a new instance of the <see cref="Focuser"/> class.
        /// Must be public for COM registration.
        /// </summary>
        public Focuser()
        {
            initialSetup();
        }

        /// <summary>
        /// Raised by the setup dialog. Re-detects the HID and re-runs initialise only while linked,
        /// and shows the user any error from it.
        /// </summary>
        protected virtual void MyInitialiseHandler(object sender, EventArgs e)
        {
            lock (usb) usb_Connected = usb.FindTheHid();
            try
            {
                if (usb_Connected && m_Connected)
                {
                    lock (usb) initialise();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Static fields are shared by every instance, and the constructor calls this, so each new
        /// instance reloads them all from DriverConfig.
        /// </summary>
        public static void initialSetup()
        {
            tempHistory = 0;
            m_Stepper_period = DriverConfig.theStepper_period;
            m_Backlash = DriverConfig.theBacklash;
            m_Usb_led_sense = DriverConfig.theUsb_led_sense;
            m_MaxStep = DriverConfig.theMaxStep;
            m_MaxIncrement = DriverConfig.theMaxIncrement;
            m_StepSize = DriverConfig.theStepSize;
            m_Position = DriverConfig.theCurrentPosition;
            m_PositionNow = DriverConfig.theCurrentPosition;
            m_isTempCompEnabled = DriverConfig.isTempCompEnabled;
        }

        public void initialise()
        {
            bool Okay ;
            byte[] BufferIn = null;

            int led_sense;
            // The LED setting is sent to the device as 0xff for on and 0x00 for off.
            if (m_Usb_led_sense) led_sense = 0xff; else led_sense = 0x00;

            // The period is scaled in a copy, so the shared field keeps the profile's value.
            double stepper_period = m_Stepper_period * 7.6;
            // Backlash goes in the high byte and the scaled period in the low byte. For example,
            // backlash 3 and period 10 scale to 76, so (3 << 8) + 76 = 844.
            int backlashstepperArg = (m_Backlash << 8) + (int)stepper_period; //is a signed 16 bit integer in hardware

            // start temperature monitors
            LogTimer.Start();

            //get the PIC firmware version
            usb.ExchangeOutputReports(0x40, 0, 0);
            Okay = usb.ExInputReports(ref BufferIn);
            if (Okay)
            {
                // The version is built as major.minor from bytes 3 and 2. For example, 4 and 1
                // give "4.1".
                DriverConfig.thePicVersion = BufferIn[3] + "." + BufferIn[2];
                picMajor = BufferIn[3];
                // Firmware older than major version 4 limits MaxIncrement to 30000.
                if (picMajor < 4)
                {
                    if (DriverConfig.theMaxIncrement > 30000)
                    {
                        DriverConfig.theMaxIncrement = 30000;
                        m_MaxIncrement = 30000;
                        MessageBox.Show("The Max increament has been reduced to 30,000 - upgrade to PIC firmware > V4.0");
                    }
                }
            }
            else
            {
                m_Connected = false;
                throw new Exception("Could not connect to SeltaVik USB device !");
            }
            usb.ExchangeOutputReports(0x30, led_sense, backlashstepperArg);
        }

        public void establishLink(bool linkValue)
        {
            if (linkValue)
            {
                if (usb_Connected)
                {
                    LogTimer.Elapsed -= OnLogEvent;
                    LogTimer.Elapsed += OnLogEvent;

                    //get the PIC firmware version
                    byte[] BufferIn = null;
                    usb.ExchangeOutputReports(0x40, 0, 0);
                    bool Okay = false;
                    Okay = usb.ExInputReports(ref BufferIn);
                    if (Okay)
                    {
                        DriverConfig.thePicVersion = BufferIn[3] + "." + BufferIn[2];
                        picMajor = BufferIn[3];
                        if (picMajor < 4)
                        {
                            if (DriverConfig.theMaxIncrement > 30000)
                            {
                                DriverConfig.theMaxIncrement = 30000;
                                m_MaxIncrement = 30000;
                                MessageBox.Show("The Max increament has been reduced to 30,000 - upgrade to PIC firmware > V4.0");
                            }
                        }
                    }
                    else
                    {
                        m_Connected = false;
                        throw new Exception("Could not connect to SeltaVik USB device !");
                    }

                    // get an initial temperature
                    double theTempNow = 0;
                    // Tries up to five times, 100 ms apart, and treats 0 as a failed read. If no
                    // reading succeeds, the probe is marked absent. The result becomes the
                    // compensation baseline.
                    for (int i = 0; i < 5; i++)
                    {
                        theTempNow = GetTheTemperature();
                        if (isTempProbePresent && theTempNow != 0)
                        {
                            // if ok break out of loop
                            break;
                        } else
                        {
                            // wait 100ms and try again
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    if (theTempNow == 0) isTempProbePresent = false;
                    theStartTemp = theTempNow;

                    // Compensation and logging run once a second.
                    LogTimer.Interval = 1000;// 1000ms
                    LogTimer.Enabled = true;

                    MoveTimer.Elapsed -= OnMotorEvent;
                    MoveTimer.Elapsed += OnMotorEvent;
                    MoveTimer.Interval = 250;
                    MoveTimer.Enabled = true;
                    // The handler is attached but the poll stays stopped until Move starts it.
                    MoveTimer.Stop();

                    initialise();
                }
                else
                {
                    m_Connected = false;
                    throw new Exception("Could not connect to SeltaVik USB device !");
                }
            }
            else// link not false
            {
                m_Connected = false;
                usb_Connected = false;
                LogTimer.Stop();
                MoveTimer.Stop();
                // The position is saved so initialSetup restores it at the next start.
                DriverConfig.theCurrentPosition = m_Position;

                usb.Shutdown();
            }
        }

        //
        // PUBLIC COM INTERFACE IFocuser IMPLEMENTATION
        //

        #region IFocuser Implementation

        public void MoveTheFocuser(int input, bool reverse)
        {
            int duration;
            int direction = 0x10;

            if (!usb_Connected) usb_Connected = usb.FindTheHid();

            if (DriverConfig.isAbsoluteDriver)
            {
                // In absolute mode the input is first kept within 0..MaxStep. Every mode is then
                // kept within Min/MaxPosition.
                if (input < 0) input = 0;
                if (input > m_MaxStep) input = m_MaxStep;
                target = input;
            }
            else
            {
                target = input;
            }
            // set for an absolute move
            if (target < DriverConfig.MinPosition) target = DriverConfig.MinPosition;
            if (target > DriverConfig.MaxPosition) target = DriverConfig.MaxPosition;

            // 0x10 sends no motion. 0x20 and 0x30 are the two directions, swapped when reverse is
            // set.
            if (target == m_Position || !usb_Connected) direction = 0x10;
            else if (target < m_Position)
            {
                if (!reverse) direction = 0x20; else direction = 0x30;
            }
            else if (!reverse) direction = 0x30; else direction = 0x20;

            // Without a device the target falls back to the current position, so the distance is 0
            // and the stored position is unchanged.
            if (!usb_Connected)
            {
                target = m_Position;
            }

            duration = Math.Abs(target - m_Position);
            if (usb_Connected) usb.ExchangeOutputReports(0x00, direction, duration);
            // The full commanded distance is kept so a later halt can work out where the motor
            // really stopped.
            haltoffset = duration;
            // Position reports the target as soon as the command is sent, not as the motor
            // travels. HaltMoving depends on haltoffset to correct it if motion is cut short.
            m_Position = target;
            DriverConfig.theCurrentPosition = target;
        }

        public void MotorMoving()
        {
            bool Okay = false;
            byte[] BufferIn = null;
            int Mode, _ticks;
            if (usb_Connected)
            {
                usb.ExchangeOutputReports(0x10, 0x00, 0x00);
                Okay = usb.ExInputReports(ref BufferIn);
            }
            // A byte 1 of 0x10 marks the motor as stopped. Any other reply, or a failed read while
            // connected, counts as still moving.
            if (Okay && BufferIn[1] == 0x10) m_Moving = false; else if (usb_Connected == false) m_Moving = false;
            else m_Moving = true;

            Okay = false;
            if (usb_Connected)
            {
                usb.ExchangeOutputReports(0x20, 0x00, 0x00);
                Okay = usb.ExInputReports(ref BufferIn);
            }

            if (Okay)
            {
                Mode = BufferIn[1];
                // Bytes 2 (low) and 3 (high) form a 16-bit step count. For example, 0x10 and 0x01
                // give 272. Mode 0x20 adds it to the position and 0x30 subtracts it.
                _ticks = (BufferIn[3] << 8) + BufferIn[2];
                if (Mode == 0x20) m_Position = m_Position + _ticks;
                if (Mode == 0x30) m_Position = m_Position - _ticks;
            }

            if (m_Position < DriverConfig.MinPosition) m_Position = DriverConfig.MinPosition;
            if (m_Position > DriverConfig.MaxPosition) m_Position = DriverConfig.MaxPosition;
            DriverConfig.theCurrentPosition = m_Position;
        }

        public void ManualUpdate()
        {
            bool Okay = false;
            byte[] BufferIn = null;
            int Mode, _ticks;
            if (usb_Connected)
            {
                usb.ExchangeOutputReports(0x20, 0x00, 0x00);
                Okay = usb.ExInputReports(ref BufferIn);
            }

            if (Okay)
            {
                Mode = BufferIn[1];
                _ticks = (BufferIn[3] << 8) + BufferIn[2];
                if (Mode == 0x20) m_Position = m_Position + _ticks;
                if (Mode == 0x30) m_Position = m_Position - _ticks;
            }
            if (m_Position < DriverConfig.MinPosition) m_Position = DriverConfig.MinPosition;
            if (m_Position > DriverConfig.MaxPosition) m_Position = DriverConfig.MaxPosition;
            DriverConfig.theCurrentPosition = m_Position;
        }

        public void HaltMoving()
        {
            bool Okay = false;
            byte[] BufferIn = null;
            int Mode, _ticks;
            if (!usb_Connected) usb_Connected = usb.FindTheHid();
            if (usb_Connected)
            {
                usb.ExchangeOutputReports(0x60, 0x00, 0x00);
                Okay = usb.ExInputReports(ref BufferIn);
            }

            if (Okay)
            {
                Mode = BufferIn[1];
                // The halt reply carries a 24-bit count in bytes 2 (low) to 4 (high). Because
                // MoveTheFocuser already set m_Position to the target, haltoffset is taken off
                // first to get back to the start, and then the steps actually run are applied. For
                // example, a move from 1000 to 1500 leaves m_Position 1500 and haltoffset 500; a
                // 0x60 reply of 200 gives 1500 - 500 + 200 = 1200.
                _ticks = (BufferIn[4] << 16) + (BufferIn[3] << 8) + BufferIn[2];
                if (Mode == 0x60) m_Position = m_Position - haltoffset + _ticks;
                // For the other direction, a move from 1500 to 1000 with a 0x70 reply of 200 gives
                // 1000 + 500 - 200 = 1300.
                if (Mode == 0x70) m_Position = m_Position + haltoffset - _ticks;
            }
            // Cleared so a second halt cannot undo the same move twice.
            haltoffset = 0;
            if (m_Position < DriverConfig.MinPosition) m_Position = DriverConfig.MinPosition;
            if (m_Position > DriverConfig.MaxPosition) m_Position = DriverConfig.MaxPosition;
            DriverConfig.theCurrentPosition = m_Position;
        }

        private void CompensationLogging()
        {
            bool Print = false;
            double theTempNow = 0;
            LogTimer.Stop();
            DateTime timeNow = DateTime.Now;
            if (!m_Moving)
            {
                theTempNow = GetTheTemperature();
                if (isTempProbePresent)
                {
                    if (theTempNow != 0)// if 0, there has been a bad read
                    {
                        if (m_isTempCompEnabled)
                        {
                            double theTempDiff = theTempNow - theStartTemp;
                            // The difference is rounded to 0.01 degree before the hysteresis test.
                            // The baseline moves only when the threshold is crossed, so slow drift
                            // builds up until it exceeds tempHyster.
                            theTempDiff = Math.Round(theTempDiff, 2);

                            if (Math.Abs(theTempDiff) >= DriverConfig.tempHyster)
                            {
                                theStartTemp = theTempNow;
                                // For example, a difference of -1.24 at 20 steps per degree gives
                                // -24.8, which rounds to -25. With a position of 5000 and no
                                // reversal, the new position is 5025. Convert.ToInt32 rounds exact
                                // halves to even.
                                int theStepDiff = Convert.ToInt32(theTempDiff * DriverConfig.stepsPerDegree);

                                int theNewPosition;
                                if (DriverConfig.tempReverse)
                                {
                                    theNewPosition = m_Position + theStepDiff;
                                }
                                else
                                {
                                    theNewPosition = m_Position - theStepDiff;
                                }
                                // Only negative results are clamped here; MoveTheFocuser applies
                                // the MaxStep and Min/MaxPosition limits.
                                if (theNewPosition < 0)
                                    theNewPosition = 0;

                                MoveTheFocuser(theNewPosition, false);
                                // Compensation moves do not use the motor poll and leave m_Moving
                                // unchanged.
                                MoveTimer.Stop();
                                if (theStepDiff != 0) Print = DriverConfig.isTempCompLoggingEnabled;
                            }
                            doPrintCount = 0;
                        }
                        else
                        {
                            if (DriverConfig.isTempLoggingEnabled)
                            {
                                // When tempTimerOnchange is set, every good reading is marked for
                                // writing; otherwise a reading is marked only after a change
                                // larger than tempDelta.
                                if (!DriverConfig.tempTimerOnchange)
                                {
                                    // tempHistory starts at 0, so the first good reading is logged
                                    // unless it lies within tempDelta of zero.
                                    if (Math.Abs(theTempNow - tempHistory) > Math.Abs(DriverConfig.tempDelta))
                                    {
                                        Print = true;
                                        tempHistory = theTempNow;
                                    }
                                }
                                else
                                {
                                    Print = true;
                                }

                                if (DriverConfig.isTempCompEnabled) Print = false;//dont print here if comp is on as the logging will do it with more info
                            }
                        }
                    }
                }

                if (Print)
                {
                    // Either writes on the tick where the counter reaches timerPeriod, or writes
                    // on every tick when compensation logging is on.
                    if (doPrintCount == DriverConfig.timerPeriod || DriverConfig.isTempCompLoggingEnabled)
                    {
                        doPrintCount = 0;

                        string date = String.Format("{0:dd-MM-yyyy}", DateTime.Now);
                        // One file per day, named by the local date, with lines appended.
                        StreamWriter sw = new StreamWriter("C:\\SeltaVik_templog_" + date + ".txt", true);
                        // The position is joined into the format text, and timeNow then fills the
                        // {0:G} placeholder.
                        sw.WriteLine("Temperature = " + theTempNow.ToString("0.00") + "  Position = " + m_Position + "  {0:G}", timeNow);
                        sw.Close();
                    }
                }

                // The counter runs from 0 to timerPeriod, so with timerPeriod 60 a line is written
                // at most once every 61 one-second ticks.
                if (doPrintCount == DriverConfig.timerPeriod || DriverConfig.isTempCompLoggingEnabled)
                {
                    doPrintCount = 0;
                }
                else
                {
                    doPrintCount++;
                }
                Print = false;
            }
        }

        public double GetTheTemperature()
        {
            bool Okay = false;
            byte[] BufferIn = null;
            int temp;
            double theTempNow = 0;
            if (!usb_Connected) usb_Connected = usb.FindTheHid();
            if (usb_Connected)
            {
                usb.ExchangeOutputReports(0x50, 0x00, 0x00);
            }
            Okay = usb.ExInputReports(ref BufferIn);
            if (Okay)
            {
                isTempProbePresent = true;
                // A reply whose byte 1 is 0x50 means there is no probe. The bytes are still
                // decoded, but callers check isTempProbePresent.
                if (BufferIn[1] == 0x50)
                {
                    isTempProbePresent = false;
                    // no temp sensor
                }
                temp = (BufferIn[3] << 8) + BufferIn[2];

                // A raw zero is replaced by the last nonzero reading, so zero can only come
                // through before any good reading has been seen.
                if (temp == 0)
                {
                    temp = lastGoodTemp;
                }
                else
                {
                    lastGoodTemp = temp;
                }

                // The raw value is in 1/256 degree units, so 0x1980 (6528) gives 25.5.
                theTempNow = Math.Round(temp / 256.0, 2);
                // Readings above 100 are treated as negative two's-complement values. For example,
                // 0xFF80 gives 255.5, and subtracting 256 gives -0.5.
                if (theTempNow > 100) theTempNow = theTempNow - 256;

                // Set from outside to make the next good reading the new compensation baseline.
                if (updateTheTemp)
                {
                    theStartTemp = theTempNow;
                    updateTheTemp = false;
                }
                tempCurrent = theTempNow;
                return theTempNow;
            }
            else
            {
                isTempProbePresent = false;
                return theTempNow;
            }
        }

        #endregion

        #region IDriver Members

        private void OnMotorEvent(object source, ElapsedEventArgs e)
        {
            // Same pattern as the log tick, so motor polls never run concurrently; a failed poll
            // still restarts the timer while the controller is connected.
            MoveTimer.Stop();
            try
            {
                lock (usb) MotorMoving();
            }
            finally
            {
                if (usb_Connected) MoveTimer.Start();
            }
        }
        private void OnLogEvent(object source, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on the thread pool. Stopping the timer for the
            // whole handler keeps ticks from overlapping, and the usb lock keeps them apart from
            // the motor poll and the client's calls while USB exchanges are in progress. A failed
            // tick still restarts the timer, but only while linked.
            LogTimer.Stop();
            try
            {
                lock (usb)
                {
                    CompensationLogging();
                    ManualUpdate();
                }
            }
            finally
            {
                if (m_Connected) LogTimer.Start();
            }
        }

        /// <summary>
        /// Register or unregister the driver with the ASCOM Platform.
        /// This is harmless if the driver is already registered/unregistered.
        /// </summary>
        /// <param name="bRegister">If <c>true</c>, registers the driver, otherwise unregisters it.</param>
        private static void RegUnregASCOM(bool bRegister)
        {
            using (Profile P = new Profile())
            {
                P.DeviceType = "Focuser";
                if (bRegister)
                {
                    P.Register(s_csDriverID, s_csDriverDescription);
                }
                else
                {
                    P.Unregister(s_csDriverID);
                }
            }
        }

        /// <summary>
        /// This function registers the driver with the ASCOM Chooser and
        /// is called automatically whenever this class is registered for COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        /// <remarks>
        /// This method typically runs in two distinct situations:
        /// <list type="numbered">
        /// <item>
        /// In Visual Studio, when the project is successfully built.
        /// For this to work correctly, the option <c>Register for COM Interop</c>
        /// must be enabled in the project settings.
        /// </item>
        /// <item>During setup, when the installer registers the assembly for COM Interop.</item>
        /// </list>
        /// This technique should mean that it is never necessary to manually register a driver with ASCOM.
        /// </remarks>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {
            RegUnregASCOM(true);
        }

        /// <summary>
        /// This function unregisters the driver from the ASCOM Chooser and
        /// is called automatically whenever this class is unregistered from COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        /// <remarks>
        /// This method typically runs in two distinct situations:
        /// <list type="numbered">
        /// <item>
        /// In Visual Studio, when the project is cleaned or prior to rebuilding.
        /// For this to work correctly, the option <c>Register for COM Interop</c>
        /// must be enabled in the project settings.
        /// </item>
        /// <item>During uninstall, when the installer unregisters the assembly from COM Interop.</item>
        /// </list>
        /// This technique should mean that it is never necessary to manually unregister a driver from ASCOM.
        /// </remarks>
        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {
            RegUnregASCOM(false);
        }

        /// <summary>
        /// Returns true if this focuser is capable of absolute position;
        /// that is, if the Move(Int32) line actually drives to a position
        /// </summary>
        /// <value>true/false</value>
        public bool Absolute
        {
            get
            {
                return true; // This is an absolute focuser
            }
        }

        /// <summary>Immediately stops a focuser motion.</summary>
        public void Halt()
        {
            lock (usb) MotorMoving(); // get latest number or we could get huge overshoot
            // A halt is sent only if the device still reports motion; otherwise the position set
            // by the move stands.
            if (m_Moving)
            {
                lock (usb) HaltMoving();
            }
        }

        /// <summary>
        /// Returns the focuser driver name
        /// </summary>
        public string Name
        {
            get
            {
                return "SeltaVik"; //DO NOT CHANGE THIS !! Software does not work with this changed !
            }
        }

        public string DriverVersion
        {
            get
            {
                return DriverConfig.thePCVersion;
            }
        }
        /// <summary>Focuser description</summary>
        public string Description
        {
            get
            {
                return "SeltaVik " + DriverConfig.thePCVersion;
            }
        }

        /// <summary>Information about the focuser</summary>
        public string DriverInfo
        {
            get
            {
                return "SeltaVik absolute focuser driver";
            }
        }

        /// <summary>Focuser connection state</summary>
        public bool Link
        {
            get
            {
                return m_Connected;
            }
            set
            {
                // Link reports the result of HID detection straight away. establishLink runs on the
                // caller's thread, so its errors reach the caller.
                lock (usb) m_Connected = usb.FindTheHid();
                usb_Connected = m_Connected;
                // A disconnect request always reports unlinked, whatever detection found.
                if (!value) m_Connected = false;
                lock (usb) establishLink(value);
                linkDone = true;
            }
        }

        /// <summary>Maximum increment size allowed by the focuser; i.e. the maximum number of steps allowed in one move operation.</summary>
        public int MaxIncrement
        {
            get
            {
                return m_MaxIncrement;
            }
        }

        /// <summary>Maximum step position permitted.</summary>
        public int MaxStep
        {
            get
            {
                return m_MaxStep;
            }
        }

        /// <summary>Step size (microns) for the focuser.</summary>
        public double StepSize
        {
            get
            {
                return m_StepSize;
            }
        }

        /// <summary>Moves the focuser by the specified amount or to the specified position depending on the value of the Absolute property.</summary>
        public void Move(int input)
        {
            // Moves are refused while temperature compensation is enabled, because compensation
            // moves the focuser itself.
            if (!DriverConfig.isTempCompEnabled)
            {
                // Set before the command so IsMoving reads true until the first poll reports a
                // stop.
                m_Moving = true;
                MoveTimer.Start(); // Start updating the position independently
                try
                {
                    lock (usb) MoveTheFocuser(input, DriverConfig.clientReverse);
                }
                catch
                {

                }
            }
            else
            {
                MessageBox.Show("An attempt as been made to move with TempComp enabled - invalid");
            }
        }

        /// <summary>True if the focuser is currently moving to a new position. False if the focuser is stationary.</summary>
        public bool IsMoving
        {
            get
            {
                // Polling stops once the motor is no longer moving.
                if (!m_Moving) MoveTimer.Stop();
                return m_Moving;
            }
        }

        /// <summary>Current focuser position, in steps.</summary>
        public int Position
        {
            get
            {
                return m_Position; // Return the focuser position
            }
        }

        /// <summary>Shows the ASCOM Setup dialogue form.</summary>
        public void SetupDialog()
        {
            SetupDialogForm F = new SetupDialogForm();
            F.initialiseEvent += MyInitialiseHandler;

            F.ShowDialog();
        }

        #endregion

        /// <summary>True if temperature compensation is enabled.</summary>
        public bool TempComp
        {
            get
            {
                return DriverConfig.isTempCompEnabled;
            }
            set
            {
                // When compensation is unavailable, setting false is accepted without effect; only
                // setting true throws.
                if (DriverConfig.isTempCompAvailable)
                {
                    DriverConfig.isTempCompEnabled = value;
                    m_isTempCompEnabled = value;
                }
                else
                {
                    if (value)
                    {
                        throw new PropertyNotImplementedException("TempComp", false);
                    }
                }
            }
        }

        /// <summary>True if focuser has temperature compensation mode available.</summary>
        public bool TempCompAvailable
        {
            get
            {
                return DriverConfig.isTempCompAvailable;
            }
        }

        /// <summary>Current ambient temperature as measured by the focuser.</summary>
        /// <value>Celsius</value>
        public double Temperature
        {
            get
            {
                double Sensor1 = 0;
                for (int i = 0; i < 5; i++)
                {
                    lock (usb) Sensor1 = GetTheTemperature();
                    if (isTempProbePresent && Sensor1 != 0)
                    {
                        // if ok break out of loop
                        break;
                    }
                    else
                    {
                        // wait 100ms and try again
                        System.Threading.Thread.Sleep(100);
                    }
                }

                if (isTempProbePresent) 
                    return Sensor1;
                // Thrown when no probe answered after five tries.
                throw new PropertyNotImplementedException("Temperature", false);
            }
        }
    }
}
