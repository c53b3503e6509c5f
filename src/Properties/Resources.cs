/*
 * Supplies the program's pictures and its fixed texts. Each picture property looks up a PNG
 * embedded in the assembly by name, decodes it and returns an independent copy, so every read
 * costs a decode and yields a new Bitmap. The string constants hold captions, status messages and
 * device names as compile-time values.
 */
using System.Drawing;
using System.IO;

namespace winVEXOSUtil.Properties
{
    /// <summary>
    /// The pictures are blank placeholders embedded from Properties/Resources/*.png.
    /// </summary>
    internal static class Resources
    {
        // A copy of the decoded picture, so that it does not hang on the resource stream.
        private static Bitmap Image(string name)
        {
            // The name must match the embedded resource exactly: Image("gyro_blue_2") looks for
            // winVEXOSUtil.Properties.Resources.gyro_blue_2.png. If no resource has that name,
            // GetManifestResourceStream returns null and the Bitmap constructor throws, so a
            // misspelt name fails only when its property is read.
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("winVEXOSUtil.Properties.Resources." + name + ".png"))
            using (Bitmap picture = new Bitmap(stream))
            {
                // Both usings dispose the stream and the first bitmap after this return, so only
                // the copy outlives the method and the caller owns it.
                return new Bitmap(picture);
            }
        }

        /// <summary>
        /// Every read calls Image again, which means a fresh decode and a separate Bitmap each
        /// time, so two reads are never the same object and each result is the caller's to dispose.
        /// The property name and the string passed to Image are independent, so renaming only one
        /// still compiles but throws on the first read.
        /// </summary>
        internal static Bitmap brain_greenblack => Image("brain_greenblack");
        internal static Bitmap brain_greenblue => Image("brain_greenblue");
        internal static Bitmap brain_greengray => Image("brain_greengray");
        internal static Bitmap brain_greenwhite => Image("brain_greenwhite");
        internal static Bitmap brain_iqblue_greenblack => Image("brain_iqblue_greenblack");
        internal static Bitmap brain_iqblue_greenblue => Image("brain_iqblue_greenblue");
        internal static Bitmap brain_iqblue_greengray => Image("brain_iqblue_greengray");
        internal static Bitmap brain_iqblue_greenwhite => Image("brain_iqblue_greenwhite");
        internal static Bitmap brain_iqblue_yellowblue => Image("brain_iqblue_yellowblue");
        internal static Bitmap brain_yellowblue => Image("brain_yellowblue");
        internal static Bitmap bumper_blue_3 => Image("bumper_blue_3");
        internal static Bitmap bumper_green_3 => Image("bumper_green_3");
        internal static Bitmap camera_green_3 => Image("camera_green_3");
        internal static Bitmap colorsensor_blue_2 => Image("colorsensor_blue_2");
        internal static Bitmap colorsensor_green_2 => Image("colorsensor_green_2");
        internal static Bitmap colorsensor_yellow_2 => Image("colorsensor_yellow_2");
        internal static Bitmap controller_greenblack => Image("controller_greenblack");
        internal static Bitmap controller_greenblue => Image("controller_greenblue");
        internal static Bitmap controller_greengray => Image("controller_greengray");
        internal static Bitmap controller_yellowblue => Image("controller_yellowblue");
        internal static Bitmap distancesensor_blue_2 => Image("distancesensor_blue_2");
        internal static Bitmap distancesensor_green_2 => Image("distancesensor_green_2");
        internal static Bitmap distancesensor_yellow_2 => Image("distancesensor_yellow_2");
        internal static Bitmap green_controller_blue_radio => Image("green_controller_blue_radio");
        internal static Bitmap greenbrain_blueiq_yellowblueradio => Image("greenbrain_blueiq_yellowblueradio");
        internal static Bitmap greenbrain_yellowblueradio => Image("greenbrain_yellowblueradio");
        internal static Bitmap greencontroller_no_radio => Image("greencontroller_no_radio");
        internal static Bitmap gyro_blue_2 => Image("gyro_blue_2");
        internal static Bitmap gyro_green_2 => Image("gyro_green_2");
        internal static Bitmap gyro_yellow_2 => Image("gyro_yellow_2");
        internal static Bitmap motor_blue_2 => Image("motor_blue_2");
        internal static Bitmap motor_green_2 => Image("motor_green_2");
        internal static Bitmap motor_yellow_2 => Image("motor_yellow_2");
        internal static Bitmap touchled_blue_2 => Image("touchled_blue_2");
        internal static Bitmap touchled_green_2 => Image("touchled_green_2");
        internal static Bitmap touchled_yellow_2 => Image("touchled_yellow_2");
        internal static Bitmap unknown_device => Image("unknown_device");
        internal static Bitmap yellow_controller_black_radio => Image("yellow_controller_black_radio");
        internal static Bitmap yellow_controller_blue_radio => Image("yellow_controller_blue_radio");
        internal static Bitmap yellow_controller_gray_radio => Image("yellow_controller_gray_radio");
        internal static Bitmap yellowbrain_blackradio => Image("yellowbrain_blackradio");
        internal static Bitmap yellowbrain_blueiq_blackradio => Image("yellowbrain_blueiq_blackradio");
        internal static Bitmap yellowbrain_blueiq_grayradio => Image("yellowbrain_blueiq_grayradio");
        internal static Bitmap yellowbrain_blueiq_greenradio => Image("yellowbrain_blueiq_greenradio");
        internal static Bitmap yellowbrain_blueiq_whiteradio => Image("yellowbrain_blueiq_whiteradio");
        internal static Bitmap yellowbrain_grayradio => Image("yellowbrain_grayradio");
        internal static Bitmap yellowbrain_greenblueradio => Image("yellowbrain_greenblueradio");
        internal static Bitmap yellowbrain_whiteradio => Image("yellowbrain_whiteradio");
        internal static Bitmap yellowcontroller_no_radio => Image("yellowcontroller_no_radio");

        /// <summary>
        /// Being const, these texts are fixed at compile time and copied into each place that uses
        /// them; they are plain English, with no lookup for another language.
        /// </summary>
        internal const string strController = "Controller";
        internal const string strRobotBrain = "Robot brain";
        /// <summary>
        /// These four begin in lower case with "with", so they read as the tail of another text
        /// rather than standing alone.
        /// </summary>
        internal const string strSmartRadio = "with smart radio";
        internal const string str900MHzRadio = "with 900 MHz radio";
        internal const string str24GHzRadio = "with 2.4 GHz radio";
        internal const string strNoRadio = "with no radio";
        internal const string strInstalled = "installed";
        internal const string strLoginFailed = "Sign-in failed. Check your user name and password.";
        internal const string strWebSearch = "Looking for the latest firmware...";
        /// <summary>
        /// The interval named here is only text; no value in this class sets it.
        /// </summary>
        internal const string strNoWeb = "The firmware server can't be reached. Trying again every 10 seconds.";
        internal const string strUtilNeedsUpdate = "A newer version of this program is available.";
        internal const string strUtilUpdateDownloading = "Downloading the newer version of this program...";
        internal const string strDownloadError = "The newer version could not be downloaded or started.";
        internal const string strConnectDevice = "Connect a robot brain with its USB cable and turn it on.";
        internal const string strSelectUI = "The brain needs an update. Choose how the brain shows it.";
        internal const string strUpdateingVEXos = "Updating the firmware. Keep the brain connected and turned on.";
        internal const string strLostPower = "The brain was disconnected. Reconnect it and turn it on to finish the update.";
        internal const string strUpToDate = "The brain and its devices are up to date.";
        internal const string strWorkOffline = "Work offline";
        internal const string strDownloadUpdate = "Download";
        internal const string strCancel = "Cancel";
        internal const string strOK = "OK";
        internal const string strMotor = "Smart motor";
        internal const string strTouchLED = "Touch LED";
        internal const string strColorSensor = "Color sensor";
        internal const string strBumper = "Bumper switch";
        internal const string strGyro = "Gyro sensor";
        internal const string strDistanceSensor = "Distance sensor";
        internal const string strVisionSensor = "Vision sensor";
        internal const string strUnknownDevice = "Unknown device";
    }
}
