/*
 * Reads and writes the focuser driver's saved settings through the ASCOM Profile, one static
 * property per setting, each kept as a string value under the driver ID's Configuration subkey for
 * the Focuser device type. Every getter and setter builds its own ProfileClass, sets the device
 * type, calls SubKeyCheck so the subkey exists, then reads or writes one named value. Nothing is
 * cached, so every access goes to the profile store. Getters turn a missing or empty value into a
 * fixed default and otherwise parse the stored text, and setters store value.ToString().
 */
using System;
using ASCOM.Helper;

namespace ASCOM.SeltaVik
{
    /// <summary>
    /// Every member is static and the only fields are string constants, so all settings live in the
    /// profile store rather than in memory, and the properties can be used in any order.
    /// </summary>
    class DriverConfig
    {
        /// <summary>
        /// Driver ID under which every value is kept; a different ID points every property at a
        /// profile entry where nothing is stored yet, so every getter would return its default.
        /// </summary>
        const string DRIVER_ID = "ASCOM.SeltaVik.Focuser";

        const string SUBKEY_CONFIGURATION = "Configuration";
        /// <summary>
        /// Constant names and stored value names differ in places, for example backlash is kept
        /// under MaxBacklash and the stepper period under MaxStepper_period. Changing a stored name
        /// here leaves earlier saved values unread, and the getter falls back to its default.
        /// </summary>
        const string VALUE_ABSOLUTE = "IsAbsolute";
        const string VALUE_STEPSIZE = "StepSize";
        const string VALUE_MAXINCREMENT = "MaxIncrement";
        const string VALUE_MAXSTEP = "MaxStep";
        const string VALUE_STEPPER_PERIOD = "MaxStepper_period";
        const string VALUE_BACKLASH = "MaxBacklash";
        const string VALUE_USB_LED_SENSE = "MaxUsb_led_sense";
        const string VALUE_PIC_VERSION = "Pic_version";
        const string VALUE_PC_VERSION = "PC_version";
        const string CURRENT_POSITION = "CurrentPosition";
        const string MIN_POSITION = "MinPosition";
        const string MAX_POSITION = "MaxPosition";
        const string CLIENT_REVERSE = "ClientReverse";
        const string TIMER_ONCHANGE = "TimerOnchange";
        const string TIMER_PERIOD = "TimerPeriod";
        const string TEMP_DELTA = "TempDelta";
        const string STEPS_PER_DEGREE = "StepsPerDegree";
        const string TEMP_HYSTER = "TempHyster";
        const string TEMP_REVERSE = "TempReverse";
        const string TEMP_COMP_AVAILABLE = "TempCompAvailable";
        const string TEMP_COMP_ENABLED = "TempCompEnabled";
        const string TEMP_LOGGING_ENABLED = "TempLoggingEnabled";
        const string TEMP_COMP_LOGGING_ENABLED = "TempCompLoggingEnabled";

        /// <summary>
        /// Makes sure the Configuration subkey exists before a value is read or written.
        /// Enumerating the subkeys serves only as a probe: any exception from it is taken to mean
        /// the subkey is missing, and the subkey is then created. When the enumeration succeeds,
        /// nothing is changed.
        /// </summary>
        private static void SubKeyCheck()
        {
            ProfileClass rProfile = new ProfileClass();

            // Set before any profile call so that the driver ID is looked up among Focuser
            // drivers; every getter and setter repeats this on its own ProfileClass instance.
            rProfile.DeviceTypeV = "Focuser";
            try
            {
                rProfile.SubKeys(DRIVER_ID, SUBKEY_CONFIGURATION);
            }
            catch (Exception)
            {
                // An exception thrown while creating the subkey is not caught here and reaches the
                // getter or setter that called SubKeyCheck.
                rProfile.CreateSubKey(DRIVER_ID, SUBKEY_CONFIGURATION);
            }
        }

        /// <summary>
        /// Text is kept as given with no parsing, so any non-empty stored string is returned
        /// unchanged; with nothing stored the getter returns X.X.
        /// </summary>
        public static string thePicVersion
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, VALUE_PIC_VERSION, SUBKEY_CONFIGURATION);

                // Null and the empty string both count as not stored, so writing an empty string
                // makes later reads return the default rather than empty text.
                if ((value != null) && (value != ""))
                    return value;
                return "X.X";
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                // For a string, ToString returns the same text. Assigning null throws
                // NullReferenceException here, after SubKeyCheck has already run and before
                // anything is written.
                rProfile.WriteValue(DRIVER_ID, VALUE_PIC_VERSION, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        public static string thePCVersion
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, VALUE_PC_VERSION, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return value;
                // Default when no PC version is stored. The getter does not write it back, so the
                // store stays empty until the setter runs.
                return "3.15";
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, VALUE_PC_VERSION, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        public static double theStepSize
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, VALUE_STEPSIZE, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToDouble(value);
                return 36;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, VALUE_STEPSIZE, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        /// <summary>
        /// Defaults to 150000, the same default as theMaxStep and MaxPosition. The three are kept
        /// under separate value names, and nothing here keeps them in step when one changes.
        /// </summary>
        public static int theMaxIncrement
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, VALUE_MAXINCREMENT, SUBKEY_CONFIGURATION);

                // Convert.ToInt32 throws FormatException for non-integer text such as 1.5 and
                // OverflowException for numbers beyond the Int32 range; neither is caught.
                if ((value != null) && (value != ""))
                    return Convert.ToInt32(value);
                return 150000;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, VALUE_MAXINCREMENT, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        public static int theMaxStep
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, VALUE_MAXSTEP, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToInt32(value);
                return 150000;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, VALUE_MAXSTEP, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        /// <summary>
        /// A double stored under the value name MaxStepper_period; defaults to 3 when nothing is
        /// stored, and follows the same culture rule as theStepSize.
        /// </summary>
        public static double theStepper_period
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, VALUE_STEPPER_PERIOD, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToDouble(value);
                return 3;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, VALUE_STEPPER_PERIOD, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        /// <summary>
        /// Worked cases: stored text 12 gives 12, an empty or missing value gives 6, and stored
        /// text abc throws FormatException from Convert.ToInt32.
        /// </summary>
        public static int theBacklash
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, VALUE_BACKLASH, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToInt32(value);
                return 6;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, VALUE_BACKLASH, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        /// <summary>
        /// Read with Convert.ToBoolean, while the other flags here use bool.Parse. For a non-null
        /// string both accept the same text: True or False in any letter case, with surrounding
        /// white space allowed. Defaults to false.
        /// </summary>
        public static bool theUsb_led_sense
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, VALUE_USB_LED_SENSE, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToBoolean(value);
                return false;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, VALUE_USB_LED_SENSE, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        /// <summary>
        /// The only flag here whose default is true, so a fresh profile reports true until false is
        /// written.
        /// </summary>
        public static bool isAbsoluteDriver
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, VALUE_ABSOLUTE, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return bool.Parse(value);
                return true;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                // bool.ToString writes True or False, which bool.Parse in the getter reads back.
                rProfile.WriteValue(DRIVER_ID, VALUE_ABSOLUTE, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        /// <summary>
        /// Each assignment writes straight to the profile store. With nothing stored the getter
        /// returns 25000, which lies inside the default MinPosition 0 to MaxPosition 150000 range.
        /// </summary>
        public static int theCurrentPosition
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, CURRENT_POSITION, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToInt32(value);
                return 25000;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, CURRENT_POSITION, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }
        /// <summary>
        /// Flag kept under TimerOnchange; missing or empty reads as false.
        /// </summary>
        public static bool tempTimerOnchange
        { 
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, TIMER_ONCHANGE, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return bool.Parse(value);
                return false;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, TIMER_ONCHANGE, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }
        /// <summary>
        /// Integer kept under TimerPeriod with default 10. Like every integer setting here, it is
        /// stored as the decimal text from int.ToString.
        /// </summary>
        public static int timerPeriod
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, TIMER_PERIOD, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToInt32(value);
                return 10;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, TIMER_PERIOD, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }
        /// <summary>
        /// Defaults to 0.5, the same default as tempHyster; both are doubles and follow the culture
        /// rule of theStepSize.
        /// </summary>
        public static double tempDelta
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, TEMP_DELTA, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToDouble(value);
                return 0.5;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, TEMP_DELTA, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }
        /// <summary>
        /// Integer with default 10; stored text such as 2.5 is not an integer to Convert.ToInt32
        /// and throws rather than being rounded.
        /// </summary>
        public static int stepsPerDegree
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, STEPS_PER_DEGREE, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToInt32(value);
                return 10;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, STEPS_PER_DEGREE, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        /// <summary>
        /// Written independently of MinPosition. Nothing in this class checks that MinPosition
        /// stays below MaxPosition, so any ordering between them rests with the code that sets
        /// them.
        /// </summary>
        public static int MaxPosition
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, MAX_POSITION, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToInt32(value);
                return 150000;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, MAX_POSITION, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }

        /// <summary>
        /// Defaults to 0 when nothing is stored, which keeps the default range 0 to 150000 ordered.
        /// </summary>
        public static int MinPosition
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, MIN_POSITION, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToInt32(value);
                return 0;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, MIN_POSITION, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }


        /// <summary>
        /// Read with bool.Parse, so stored text other than True or False in any case, for example 1
        /// or yes, throws FormatException instead of giving the default false.
        /// </summary>
        public static bool clientReverse
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, CLIENT_REVERSE, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return bool.Parse(value);
                return false;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, CLIENT_REVERSE, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }


        /// <summary>
        /// Double with default 0.5, stored under TempHyster; it uses the same parsing and culture
        /// rules as tempDelta.
        /// </summary>
        public static double tempHyster
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, TEMP_HYSTER, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return Convert.ToDouble(value);
                return 0.5;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, TEMP_HYSTER, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }
        /// <summary>
        /// Flag kept under TempReverse; missing or empty reads as false.
        /// </summary>
        public static bool tempReverse
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, TEMP_REVERSE, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return bool.Parse(value);
                return false;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, TEMP_REVERSE, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }
        /// <summary>
        /// Defaults to false. It is kept apart from isTempCompEnabled, and writing one does not
        /// read or change the other.
        /// </summary>
        public static bool isTempCompAvailable
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, TEMP_COMP_AVAILABLE, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return bool.Parse(value);
                return false;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, TEMP_COMP_AVAILABLE, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }
        /// <summary>
        /// Stored separately from isTempCompAvailable; setting this to true does not check or
        /// change the availability flag.
        /// </summary>
        public static bool isTempCompEnabled
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, TEMP_COMP_ENABLED, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return bool.Parse(value);
                return false;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, TEMP_COMP_ENABLED, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }
        /// <summary>
        /// Kept under TempLoggingEnabled, separate from isTempCompLoggingEnabled; each is read and
        /// written on its own with default false.
        /// </summary>
        public static bool isTempLoggingEnabled
        {
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, TEMP_LOGGING_ENABLED, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return bool.Parse(value);
                return false;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                rProfile.WriteValue(DRIVER_ID, TEMP_LOGGING_ENABLED, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }
        /// <summary>
        /// Property-access method to indicate whether the temperature compensation function shall be logged.
        /// </summary>
        /// <value>true, if logging enabled, otherwise false.</value>
        public static bool isTempCompLoggingEnabled
        {
            // A missing or empty value reads as false, so this flag stays off until true is
            // written.
            get
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                string value;

                SubKeyCheck();

                value = rProfile.GetValue(DRIVER_ID, TEMP_COMP_LOGGING_ENABLED, SUBKEY_CONFIGURATION);

                if ((value != null) && (value != ""))
                    return bool.Parse(value);
                return false;
            }
            set
            {
                ProfileClass rProfile = new ProfileClass();
                rProfile.DeviceTypeV = "Focuser";
                SubKeyCheck();
                // Writes True or False under TempCompLoggingEnabled. The next read of the getter
                // sees it at once, because no value is cached in this class.
                rProfile.WriteValue(DRIVER_ID, TEMP_COMP_LOGGING_ENABLED, value.ToString(), SUBKEY_CONFIGURATION);
            }
        }
    }
}
