/*
 * A Windows Forms window that checks a connected VEX IQ brain and its devices against a downloaded
 * VEXos package and then starts or offers an update. At load, SearchWeb reads the server catalogs
 * on a pool thread and hands its result to WebSearchDone on the UI thread, which sets the first
 * real state. From then on, deviceTimer_Tick polls the brain, picks the package for its product
 * code and compares versions through checkDeviceUpToDate and checkDeviceVersionsToFile. While an
 * update runs, StatusTimer_Tick refreshes the progress and the pictures. Every handler changes the
 * shared state field and then calls UpdateUI, which maps that state onto texts and visible
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using winVEXOSUtil.Properties;

namespace winVEXOSUtil
{
    public partial class frmMiniMainForm : Form
    {
        /// <summary>
        /// The order of these values is relied on. UpdateUI indexes its text arrays by the numeric
        /// value, deviceTimer_Tick compares against ConnectDevice with less-than, and
        /// lblState_Click steps by one. Inserting or reordering a value shifts all of these.
        /// </summary>
        private enum UIState
        {
            WebSearch, NoWeb, UtilNeedsUpdate, UtilUpdateDownloading, DownloadError, ConnectDevice, V2SelectUI,
            V1AdvUpdating, V2AdvUpdating, V1AdvLostPower, V2AdvLostPower, V1AdvUpToDate, V2AdvUpToDate
        }

        /// <summary>
        /// Starts at WebSearch because the Load handler begins the web search at once.
        /// </summary>
        private UIState state = UIState.WebSearch;
        /// <summary>
        /// Set by the /advanced switch. It keeps pnlAdvanced shown and makes
        /// checkDeviceVersionsToFile redraw the port, brain and controller pictures.
        /// </summary>
        private bool advancedMode;
        /// <summary>
        /// Set by the /token switch. It shows lblState, button1 and button2, and it enables the
        /// manual state stepping in lblState_Click.
        /// </summary>
        private bool Token;
        /// <summary>
        /// Set by the /skipfirmwarev2 switch. Only the two UI choice buttons pass it to
        /// StartUpdate.
        /// </summary>
        private bool skipFirmwareV2;
        /// <summary>
        /// One picture per device port, indexed as port minus one, and laid out in two rows of six.
        /// </summary>
        private readonly PictureBox[] portImages = new PictureBox[12];
        // The latest package downloaded for each product code.
        private Dictionary<string, string> latestFWFiles = new Dictionary<string, string>();
        /// <summary>
        /// The private beta package names for each product code, filled by syncPrivateBetaCatalogs
        /// and read by fillPrivateBetaGrid.
        /// </summary>
        private readonly Dictionary<string, string[]> privateBetaPackages = new Dictionary<string, string[]>();
        /// <summary>
        /// The brain info from the last deviceTimer_Tick that saw a brain. Its hardware version
        /// decides between the V1 and V2 paths in StartUpdate, cmdInstallVEXos_Click and the brain
        /// picture.
        /// </summary>
        private VEXIQCDCLibWrapper.DeviceInfo devInfo;
        private string botName;
        /// <summary>
        /// The path of the package that versions are compared against. It is set only in
        /// setLatestFWFileFromFile.
        /// </summary>
        private string currentFWFile;
        /// <summary>
        /// The package's system version. A currentMajor of 0 makes isCurrentSysVersionGood accept
        /// any brain.
        /// </summary>
        private int currentMajor, currentMinor, currentBuild, currentBeta;
        /// <summary>
        /// Set by WebSearchDone. downloadUpdateFile uses it to build both the download URL and the
        /// local file name.
        /// </summary>
        private Version latestUtilVersion;
        private Timer retryTimer;
        /// <summary>
        /// The port reported by GetCurrentDownloadPort. In the advanced pictures, 13 flashes the
        /// brain radio, 99 the brain, 14 the controller and 15 the controller radio. UpdateUI
        /// resets it to 0 whenever StatusTimer is off.
        /// </summary>
        private int dldPort;
        /// <summary>
        /// statusFlashToggle flips on each UpdateStatus to make the part being written flash.
        /// updateOverride becomes true once DLD_V1_DEVICES is seen, and nothing in this form clears
        /// it. blink alternates the colour of lblInfo1.
        /// </summary>
        private bool statusFlashToggle, updateOverride, blink;

        public frmMiniMainForm()
        {
            // This must run before the loop below, which adds the port pictures to pnlAdvanced.
            InitializeComponent();
            // The arguments are lowercased, so the switches match in any case. Contains matches
            // whole arguments only.
            List<string> args = Environment.GetCommandLineArgs().Select(arg => arg.ToLowerInvariant()).ToList();
            advancedMode = args.Contains("/advanced");
            Token = args.Contains("/token");
            skipFirmwareV2 = args.Contains("/skipfirmwarev2");
            for (int i = 0; i < portImages.Length; i++)
            {
                // i % 6 gives the column and i / 6 the row. For example, i = 7 is placed at x = 12
                // + 1 * 56 = 68 and y = 190 + 1 * 56 = 246.
                portImages[i] = new PictureBox { Location = new Point(12 + i % 6 * 56, 190 + i / 6 * 56), Size = new Size(48, 48), Visible = false };
                pnlAdvanced.Controls.Add(portImages[i]);
            }
            if (!advancedMode)
            {
                // Without advanced mode the client area is cut off at the top of pnlAdvanced, so
                // the panel falls outside the window.
                ClientSize = new Size(ClientSize.Width, pnlAdvanced.Top);
            }
            // Shows the WebSearch texts before the search has a result.
            UpdateUI();
        }

        private void frmMiniMainForm_Load(object sender, EventArgs e)
        {
            // SearchWeb returns at once. deviceTimer_Tick ignores every state before
            // ConnectDevice, so polling has no effect until the search ends or the user works
            // offline.
            SearchWeb();
            deviceTimer.Start();
        }

        /// <summary>
        /// Returns false when any sensor, the brain's smart radio, the controller or the
        /// controller's smart radio differs from the package, and logs each mismatch. In advanced
        /// mode it also redraws every picture, so callers run it for that side effect as well. In
        /// either lost-power state it returns true and touches nothing. If the package fails to
        /// parse, sensors and radios are not compared and the controller counts as current.
        /// </summary>
        private bool checkDeviceVersionsToFile(string vexosFile)
        {

            bool ret = true;
            bool bResults = true;
            int maj;
            int min;
            bool bld;
            VEXIQCDCLibWrapper.RadioType rt = VEXIQCDCLibWrapper.RadioType.RadioUnknown;

            string devTypeString;
            int maj1 = 0;
            int min1 = 0;
            int bld1 = 0;
            string blTypeString;
            int maj2 = 0;
            int min2 = 0;
            int bld2 = 0;
            bool fileError = false;

            if (state == UIState.V1AdvLostPower || state == UIState.V2AdvLostPower)
            {
                return true;
            }

            // A new manager is created on each call, so the package is parsed again on every
            // device and status tick.
            VEXOSFileManager vexManager = new VEXOSFileManager();
            try
            {
                if (!vexManager.ParseZip(vexosFile))
                {
                    fileError = true;
                }
            }
            catch(Exception exc)
            {
                VEXIQCDCLibWrapper.LogError(string.Format("Error Parsing VEXos file: {0} Error: {1}", currentFWFile, exc));
                try
                {
                    // A package that throws while parsing is deleted from disk. A failure to
                    // delete is only logged.
                    if (File.Exists(vexosFile))
                    {
                        File.Delete(vexosFile);
                    }
                }
                catch (Exception exc1)
                {
                    VEXIQCDCLibWrapper.LogError(string.Format("Error Deleting VEXos file: {0} Error: {1}", currentFWFile, exc1));
                }

                fileError = true;
            }


            List<VEXIQCDCLibWrapper.DeviceObject> devices = VEXIQCDCLibWrapper.GetSensorList();

            // port is 1-based and follows the position in the sensor list. cnt counts list entries
            // to skip after a device that was drawn across three ports.
            int port = 1;
            int cnt = 0;

            foreach (VEXIQCDCLibWrapper.DeviceObject dev in devices)
            {
                bResults = true;
                // Skips the entries already drawn by a bootloader device, while still advancing
                // the port.
                if(cnt > 0)
                {
                    cnt--;
                    port++;
                    continue;
                }

                // Versions are compared only when the package has both a device entry and a
                // bootloader entry for this type. Otherwise bResults stays true and the device
                // counts as current.
                if (!fileError && vexManager.GetDeviceInfo(dev.Type, out devTypeString, out maj1, out min1, out bld1) && vexManager.GetDeviceBLInfo(dev.Type, false, out blTypeString, out maj2, out min2, out bld2))
                {
                    // The device Version is matched against the package minor version and
                    // BetaVersion against the build, and the device must be in RAM mode. For
                    // example, a package entry of 1.2.5 passes only a device with Version 2 and
                    // BetaVersion 5 that is running from RAM.
                    bResults = (min1 == dev.Version) && (bld1 == dev.BetaVersion) && (dev.Mode == VEXIQCDCLibWrapper.DeviceMode.RAM);
                    // The bootloader version is checked only for package system versions above
                    // 2.0.1. For example, 2.0.1 skips it, while 2.0.2, 2.1.0 and 3.0.0 check it.
                    // Any 1.x package never checks it.
                    if(vexManager.SystemMajorVersion > 1)
                    {
                        if(vexManager.SystemMajorVersion > 2 || vexManager.SystemMinorVersion > 0 ||  vexManager.SystemBuildVersion > 1)
                        {
                            // Only the package bootloader's major number is compared with the
                            // device's BootVersion.
                            bResults &= dev.BootVersion == maj2;
                        }
                    }

                    // A Touch LED in RAM mode always counts as current and overrides the checks
                    // above.
                    if(dev.Mode == VEXIQCDCLibWrapper.DeviceMode.RAM && dev.Type == VEXIQCDCLibWrapper.DeviceID.IQ_LED)
                    {
                        bResults = true;
                    }

                    if (!bResults)
                    {
                        VEXIQCDCLibWrapper.LogInfo(string.Format("Found sensor out of date: Type: {0} Port: {1}", dev.Type, port));
                        ret = false;
                    }
                }
                if (advancedMode)
                {
                    // A device in flash mode with Version below 3 that is not a motor is drawn as
                    // a bootloader device.
                    bool isV2Bootloader = dev.Mode == VEXIQCDCLibWrapper.DeviceMode.FLASH && dev.Version < 3 && dev.Type != VEXIQCDCLibWrapper.DeviceID.IQ_MOTOR;
                    // On the port being written, the update flag alternates with statusFlashToggle
                    // instead of showing the result of the version check.
                    portImages[port - 1].Image = GetImageForDev(dev.Type, (port == dldPort) ? statusFlashToggle : !bResults, isV2Bootloader);
                    // GetImageForDev returns null for types it does not draw, which hides the
                    // picture.
                    portImages[port - 1].Visible = portImages[port - 1].Image != null;
                    dev.Port = (byte)port;
                    portImages[port - 1].Tag = dev;
                    SetTooltip(portImages[port - 1], GetIQDeviceTypeName(dev.Type));
                    if (isV2Bootloader)
                    {
                        // A bootloader device on port 1, 4, 7 or 10 also fills the next two
                        // pictures, and cnt makes the loop skip the next two list entries. For
                        // example, such a device on port 4 fills the pictures for ports 4, 5 and
                        // 6, and the list entries for ports 5 and 6 are skipped. On any other
                        // port, only its own picture is drawn.
                        switch (port)
                        {
                            case 1:
                            case 4:
                            case 7:
                            case 10:
                                portImages[port].Image = GetImageForDev(dev.Type, !bResults, isV2Bootloader);
                                portImages[port].Visible = portImages[port].Image != null;
                                dev.Port = (byte)port;
                                portImages[port].Tag = dev;
                                portImages[port + 1].Image = GetImageForDev(dev.Type, !bResults, isV2Bootloader);
                                portImages[port + 1].Visible = portImages[port + 1].Image != null;
                                dev.Port = (byte)port;
                                portImages[port + 1].Tag = dev;
                                cnt = 2;
                                break;
                            default:
                                break;
                        }
                    }
                }
                
                // port advances once per list entry, including the skipped ones above.
                port++;
            }



            // The false argument reads the brain's radio. rt stays RadioUnknown when the call
            // fails.
            if (VEXIQCDCLibWrapper.GetRadioInfo(out rt, out maj, out min, out bld, false))
            {
                // Only a smart radio is compared. Other radio types never make the result false.
                if (!fileError && rt == VEXIQCDCLibWrapper.RadioType.Radio_Smart)
                {
                    vexManager.GetDeviceInfo(VEXIQCDCLibWrapper.DeviceID.IQ_SMARTRADIO, out devTypeString, out maj1, out min1, out bld1);

                    // The package's minor and build numbers are matched against the radio's major
                    // and minor. For example, a package entry of 1.3.7 matches a radio reporting
                    // 3.7.
                    bResults = (min1 == maj) && (bld1 == min);
                    if (!bResults)
                    {
                        VEXIQCDCLibWrapper.LogInfo(string.Format("Brain Smart radio out of date. Current Version: {0}.{1} New Version: {2}.{3}", maj, min, min1, bld1));
                        ret = false;
                    }
                }
            }

            if (advancedMode)
            {
                // The brain picture flashes its radio part while dldPort is 13 and its brain part
                // while dldPort is 99. The brain counts as current when its system version matches
                // the package or once updateOverride is set. A hardware version of 2 selects the
                // blue IQ pictures.
                pbAdvBrain.Image = GetImageFromBrainRadioIQ(rt, (dldPort == 13) ? statusFlashToggle : bResults, (dldPort == 99) ? statusFlashToggle : isCurrentSysVersionGood(devInfo) || updateOverride, (devInfo.HarwareVersion == 2));
            }

            if (VEXIQCDCLibWrapper.GetControllerInfo(out maj, out min, out bld))
            {
                if (!fileError)
                {
                    vexManager.GetDeviceInfo(VEXIQCDCLibWrapper.DeviceID.IQ_CONTROLLER, out devTypeString, out maj1, out min1, out bld1);
                }

                // This uses the same scheme as the radio: package minor and build against
                // controller major and minor. For example, 1.4.2 matches a controller at 4.2. A
                // package that failed to parse makes the controller count as current.
                bool ctrlVerGood = ((min1 == maj) && (bld1 == min)) || fileError;

                if (!ctrlVerGood)
                {
                    VEXIQCDCLibWrapper.LogInfo(string.Format("Controller out of date. Current Version: {0}.{1} New Version: {2}.{3}", maj, min, min1, bld1));
                    ret = false;
                }

                // Starts as true, so a controller without a smart radio counts as current.
                bool cntrRadioVerGood = true;


                // The true argument reads the controller's radio. This overwrites rt, so the
                // controller picture uses the controller's radio type.
                if (VEXIQCDCLibWrapper.GetRadioInfo(out rt, out maj, out min, out bld, true))
                {
                    if (!fileError && rt == VEXIQCDCLibWrapper.RadioType.Radio_Smart)
                    {
                        vexManager.GetDeviceInfo(VEXIQCDCLibWrapper.DeviceID.IQ_SMARTRADIO, out devTypeString, out maj1, out min1, out bld1);
                        cntrRadioVerGood = (min1 == maj) && (bld1 == min);
                        if (!cntrRadioVerGood)
                        {
                            VEXIQCDCLibWrapper.LogInfo(string.Format("Controller Smart radio out of date. Current Version: {0}.{1} New Version: {2}.{3}", maj, min, min1, bld1));
                            ret = false;
                        }
                    }
                }


                if (advancedMode)
                {
                    pbController.Image = GetImageFromCntrRadioIQ(rt, (15 == dldPort) ? statusFlashToggle : cntrRadioVerGood, (14 == dldPort) ? statusFlashToggle : ctrlVerGood);
                }
            }
            else if (advancedMode)
            {
                // With no controller found, its picture is cleared.
                pbController.Image = null;
            }

            // The tether label follows whether the last brain info reports a radio connection.
            lblTetherRequired.Visible = devInfo.RadioConnection;

            // Forces a full garbage collection on every call, and this method runs on each device
            // and status tick.
            GC.Collect();
            return ret;
        }

        /// <summary>
        /// Sets the controller tooltip for the radio type and returns the matching picture. Only a
        /// smart radio has a separate up-to-date colour. For the 900 MHz and 2.4 GHz radios, and
        /// for no or unknown radio, only the controller flag picks the picture.
        /// </summary>
        private Image GetImageFromCntrRadioIQ(VEXIQCDCLibWrapper.RadioType rType, bool radioUpToDate, bool cntrUpToDate)
        {

            switch (rType)
            {
                case VEXIQCDCLibWrapper.RadioType.Radio_Smart:
                    SetTooltip(pbController, string.Format("{0} {1} {2}", Resources.strController, Resources.strSmartRadio, Resources.strInstalled));
                    if (cntrUpToDate)
                    {
                        if (radioUpToDate)
                        {
                            return Resources.controller_greenblue;
                        }
                        return Resources.green_controller_blue_radio;
                    }
                    else
                    {
                        if (radioUpToDate)
                        {
                            return Resources.yellow_controller_blue_radio;
                        }
                        return Resources.controller_yellowblue;
                    }
                case VEXIQCDCLibWrapper.RadioType.Radio900:
                    SetTooltip(pbController, string.Format("{0} {1} {2}", Resources.strController, Resources.str900MHzRadio, Resources.strInstalled));
                    if (cntrUpToDate)
                    {
                        return Resources.controller_greengray;
                    }
                    return Resources.yellow_controller_gray_radio;
                case VEXIQCDCLibWrapper.RadioType.Radio_2400:
                    SetTooltip(pbController, string.Format("{0} {1} {2}", Resources.strController, Resources.str24GHzRadio, Resources.strInstalled));
                    if (cntrUpToDate)
                    {
                        return Resources.controller_greenblack;
                    }
                    return Resources.yellow_controller_black_radio;
                default:
                    SetTooltip(pbController, string.Format("{0} {1} {2}", Resources.strController, Resources.strNoRadio, Resources.strInstalled));
                    if (cntrUpToDate)
                    {
                        return Resources.greencontroller_no_radio;
                    }
                    return Resources.yellowcontroller_no_radio;
            }
        }

        /// <summary>
        /// Sets the same tooltip on the brain picture and the advanced screen label, then picks a
        /// picture from the radio type and the two flags. isV2 selects the blue IQ variants.
        /// radioUpToDate only matters for a smart radio. For the other radio types, only
        /// brainUpToDate and isV2 decide.
        /// </summary>
        private Image GetImageFromBrainRadioIQ(VEXIQCDCLibWrapper.RadioType rType, bool radioUpToDate, bool brainUpToDate, bool isV2)
        {
            string brainTxt = string.Empty;


            switch (rType)
            {
                case VEXIQCDCLibWrapper.RadioType.Radio_Smart:
                    brainTxt = string.Format("{0} {1} {2}", Resources.strRobotBrain, Resources.strSmartRadio, Resources.strInstalled);
                    SetTooltip(pbAdvBrain, brainTxt);
                    SetTooltip(lblAdvancedScreen, brainTxt);
                    if (brainUpToDate)
                    {
                        if (radioUpToDate)
                        {
                            if (isV2)
                            {
                                return Resources.brain_iqblue_greenblue;
                            }
                            return Resources.brain_greenblue;
                        }
                        if (isV2)
                        {
                            return Resources.greenbrain_blueiq_yellowblueradio;
                        }
                        return Resources.greenbrain_yellowblueradio;
                    }
                    else
                    {
                        if (radioUpToDate)
                        {
                            if (isV2)
                            {
                                return Resources.yellowbrain_blueiq_greenradio;
                            }
                            return Resources.yellowbrain_greenblueradio;
                        }
                        if (isV2)
                        {
                            return Resources.brain_iqblue_yellowblue;
                        }
                        return Resources.brain_yellowblue;
                    }

                case VEXIQCDCLibWrapper.RadioType.Radio900:
                    brainTxt = string.Format("{0} {1} {2}", Resources.strRobotBrain, Resources.str900MHzRadio, Resources.strInstalled);
                    SetTooltip(pbAdvBrain, brainTxt);
                    SetTooltip(lblAdvancedScreen, brainTxt);
                    if (brainUpToDate)
                    {
                        if (isV2)
                        {
                            return Resources.brain_iqblue_greengray;
                        }
                        return Resources.brain_greengray;
                    }
                    if (isV2)
                        {
                            return Resources.yellowbrain_blueiq_grayradio;
                        }
                        return Resources.yellowbrain_grayradio;

                case VEXIQCDCLibWrapper.RadioType.Radio_2400:
                    brainTxt = string.Format("{0} {1} {2}", Resources.strRobotBrain, Resources.str24GHzRadio, Resources.strInstalled);
                    SetTooltip(pbAdvBrain, brainTxt);
                    SetTooltip(lblAdvancedScreen, brainTxt);
                    if (brainUpToDate)
                    {
                        if (isV2)
                        {
                            return Resources.brain_iqblue_greenblack;
                        }
                        return Resources.brain_greenblack;
                    }
                    if (isV2)
                        {
                            return Resources.yellowbrain_blueiq_blackradio;
                        }
                        return Resources.yellowbrain_blackradio;
                default:
                    brainTxt = string.Format("{0} {1} {2}", Resources.strRobotBrain, Resources.strNoRadio, Resources.strInstalled);
                    SetTooltip(pbAdvBrain, brainTxt);
                    SetTooltip(lblAdvancedScreen, brainTxt);
                    if (brainUpToDate)
                    {
                        if (isV2)
                        {
                            return Resources.brain_iqblue_greenwhite;
                        }
                        return Resources.brain_greenwhite;
                    }
                    if (isV2)
                        {
                            return Resources.yellowbrain_blueiq_whiteradio;
                        }
                        return Resources.yellowbrain_whiteradio;
            }
        }

        /// <summary>
        /// Returns the picture for one port. A bootloader device that is not a motor gets the
        /// unknown-device picture. needUpdate picks yellow over green, and the blue variants are
        /// chosen by the dldPort test below. Types not listed return null.
        /// </summary>
        private Image GetImageForDev(VEXIQCDCLibWrapper.DeviceID devID, bool needUpdate, bool bootMode)
        {
            if (bootMode && devID != VEXIQCDCLibWrapper.DeviceID.IQ_MOTOR)
            {
                return Resources.unknown_device;
            }

            // port is fixed at 99, so the blue pictures below are chosen only while dldPort is 99,
            // whatever port the picture is for.
            int port = 99;

            switch (devID)
            {
                case VEXIQCDCLibWrapper.DeviceID.IQ_BUMPER:
                    // The bumper does not read needUpdate. It is green unless dldPort is 99.
                    if (port != dldPort)
                    {
                        return Resources.bumper_green_3;
                    }
                    return Resources.bumper_blue_3;
                case VEXIQCDCLibWrapper.DeviceID.IQ_GYRO:
                    if (needUpdate)
                    {
                        if (port == dldPort)
                        {
                            return Resources.gyro_blue_2;
                        }
                        return Resources.gyro_yellow_2;
                    }
                    if (port == dldPort)
                    {
                        return Resources.gyro_blue_2;
                    }
                    return Resources.gyro_green_2;
                case VEXIQCDCLibWrapper.DeviceID.IQ_LED:
                    if (needUpdate)
                    {
                        if (port == dldPort)
                        {
                            return Resources.touchled_blue_2;
                        }
                        return Resources.touchled_yellow_2;
                    }
                    if (port == dldPort)
                    {
                        return Resources.touchled_blue_2;
                    }
                    return Resources.touchled_green_2;
                case VEXIQCDCLibWrapper.DeviceID.IQ_MOTOR:
                    if (needUpdate)
                    {
                        if (port == dldPort)
                        {
                            return Resources.motor_blue_2;
                        }
                        return Resources.motor_yellow_2;
                    }
                    if (port == dldPort)
                    {
                        return Resources.motor_blue_2;
                    }
                    return Resources.motor_green_2;
                case VEXIQCDCLibWrapper.DeviceID.IQ_RGB:
                    if (needUpdate)
                    {
                        if (port == dldPort)
                        {
                            return Resources.colorsensor_blue_2;
                        }
                        return Resources.colorsensor_yellow_2;
                    }
                    if (port == dldPort)
                    {
                        return Resources.colorsensor_blue_2;
                    }
                    return Resources.colorsensor_green_2;
                case VEXIQCDCLibWrapper.DeviceID.IQ_SONAR:
                    if (needUpdate)
                    {
                        if (port == dldPort)
                        {
                            return Resources.distancesensor_blue_2;
                        }
                        return Resources.distancesensor_yellow_2;
                    }
                    if (port == dldPort)
                    {
                        return Resources.distancesensor_blue_2;
                    }
                    return Resources.distancesensor_green_2;
                case VEXIQCDCLibWrapper.DeviceID.IQ_VISION:
                    // Every branch for the vision sensor returns the same picture.
                    if (needUpdate)
                    {
                        if (port == dldPort)
                        {
                            return Resources.camera_green_3;
                        }
                        return Resources.camera_green_3;
                    }
                    if (port == dldPort)
                    {
                        return Resources.camera_green_3;
                    }
                    return Resources.camera_green_3;
            }

            // A null here leaves the port picture hidden.
            return null;
        }

        private bool isCurrentSysVersionGood(VEXIQCDCLibWrapper.DeviceInfo devInfo)
        {
            if (currentMajor == 0)
            {
                return true;
            }
            return currentBeta == devInfo.BetaVersion &&
                    currentBuild == devInfo.BuildVersion &&
                    currentMinor == devInfo.MinorVersion &&
                    currentMajor == devInfo.MajorVersion;

        }

        /// <summary>
        /// A brain is up to date only when its system version matches, it reports no sensors to
        /// update, and the file comparison passes. checkDeviceVersionsToFile is evaluated first in
        /// the return, so it always runs and redraws the advanced pictures.
        /// </summary>
        private bool checkDeviceUpToDate(VEXIQCDCLibWrapper.DeviceInfo devInfo)
        {

            bool res = isCurrentSysVersionGood(devInfo);
            if (!res)
            {
                VEXIQCDCLibWrapper.LogInfo(string.Format("System Version out of date: Current: {0}.{1}.{2}.{3} New: {4}.{5}.{6}.{7}",
                    currentMajor, currentMinor, currentBuild, currentBeta, devInfo.MajorVersion, devInfo.MinorVersion, devInfo.BuildVersion, devInfo.BetaVersion));
            }
            // This count comes from the brain itself and is separate from the per-device
            // comparison against the package.
            int sensorsToUpdate = VEXIQCDCLibWrapper.GetSensorsToUpdateCount();
            if (sensorsToUpdate > 0)
            {
                VEXIQCDCLibWrapper.LogInfo(string.Format("Brain says {0} sensors are out of date.", sensorsToUpdate));
            }
            return checkDeviceVersionsToFile(currentFWFile) && sensorsToUpdate == 0 &&  res;
        }


        private void StatusTimer_Tick(object sender, EventArgs e)
        {
            // UpdateUI enables this timer only while updating or in a lost-power state. While
            // updating, it refreshes the status and blinks the label. In a lost-power state, it
            // only blinks the label.
            if (state != UIState.V2AdvLostPower && state != UIState.V1AdvLostPower)
            {
                UpdateStatus();
                lblInfo1.ForeColor = blink ? Color.Red : Color.Black;
                blink = !blink;
                return;
            }

            if (state == UIState.V2AdvLostPower || state == UIState.V1AdvLostPower)
            {
                lblInfo1.ForeColor = blink ? Color.Red : Color.Black;
                blink = !blink;
            }
        }

        /// <summary>
        /// Runs once per StatusTimer tick during an update. It mirrors the library's progress into
        /// both bars, records which port is being written, and redraws the pictures through
        /// checkDeviceVersionsToFile.
        /// </summary>
        private void UpdateStatus()
        {
            int prog = VEXIQCDCLibWrapper.GetProgressValue();
            VEXIQCDCLibWrapper.DownloadState dldState = VEXIQCDCLibWrapper.GetDldState();

            // Out-of-range values are skipped because setting a ProgressBar Value outside Minimum
            // to Maximum throws. The range of progBrainUpdate is used for both bars.
            if (prog >= progBrainUpdate.Minimum && prog <= progBrainUpdate.Maximum)
            {
                progAdvBrainUpdate.Value = progBrainUpdate.Value = prog;
            }

            if (dldState == VEXIQCDCLibWrapper.DownloadState.DLD_V1_DEVICES)
            {
                updateOverride = true;
            }
            dldPort = VEXIQCDCLibWrapper.GetCurrentDownloadPort();
            statusFlashToggle = !statusFlashToggle;
            // The result is ignored. The call is made only to redraw the pictures with the new
            // dldPort and toggle.
            checkDeviceVersionsToFile(currentFWFile);

            // Replaces the text UpdateUI set for the state with the updating text on each tick.
            lblAdvancedScreen.Text = Resources.strUpdateingVEXos;
        }

        private void cmdTextUI_Click(object sender, EventArgs e)
        {
            // These two buttons are shown only in V2SelectUI. Both pass the /skipfirmwarev2
            // switch.
            StartUpdate(false, skipFirmwareV2);
        }

        private void cmdGraphicalUI_Click(object sender, EventArgs e)
        {
            StartUpdate(true, skipFirmwareV2);
        }

        /// <summary>
        /// The action depends on the state. NoWeb works offline, UtilNeedsUpdate downloads the new
        /// utility, UtilUpdateDownloading aborts, and DownloadError returns to ConnectDevice.
        /// Working offline leaves latestFWFiles empty, so deviceTimer_Tick then counts every brain
        /// as up to date.
        /// </summary>
        private void cmdMainButton_Click(object sender, EventArgs e)
        {
            if (state == UIState.NoWeb)
            {
                // retryTimer exists only after a failed search. The null check covers reaching
                // NoWeb without one, for example by stepping states with lblState.
                if (retryTimer != null)
                {
                    retryTimer.Stop();
                }
                state = UIState.ConnectDevice;
                UpdateUI();
            }
            else if (state == UIState.UtilNeedsUpdate)
            {
                downloadUpdateFile();
            }
            else if (state == UIState.UtilUpdateDownloading)
            {
                // The download callback sees the cancellation and keeps the ConnectDevice state
                // set here.
                VEXDownloader.AbortDownload();
                state = UIState.ConnectDevice;
                UpdateUI();
            }
            else if (state == UIState.DownloadError)
            {
                state = UIState.ConnectDevice;
                UpdateUI();
            }
        }

        private void lblUnlock_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (frmLogin loginForm = new frmLogin() { StartPosition = FormStartPosition.CenterParent })
            {
                // Any dialog result other than Cancel goes on to read the private catalog for the
                // brain's product code. A failed read shows a message and keeps the unlock link
                // visible.
                if (loginForm.ShowDialog(this) != DialogResult.Cancel)
                {
                    if (syncPrivateBetaCatalogs(VEXProducts.GetProdCode(devInfo.ProductID, devInfo.HarwareVersion)))
                    {
                        fillPrivateBetaGrid(VEXProducts.GetProdCode(devInfo.ProductID, devInfo.HarwareVersion));
                    }
                    else
                    {
                        MessageBox.Show(this, Resources.strLoginFailed);
                        lblUnlock.Visible = true;
                    }
                }
            }
        }

        private void cmdBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // With no saved path, the dialog opens on the desktop. Otherwise it preselects the
            // saved path.
            if (string.IsNullOrEmpty(Settings.Default.FWPath))
            {
                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            else
            {
                ofd.FileName = Settings.Default.FWPath;
            }

            ofd.Filter = "VEXOS Files (*.vexos) | *.vexos;";

            if (ofd.ShowDialog(this) == DialogResult.OK)
            {
                // The chosen path is shown in the text box and saved to the settings for next
                // time.
                Settings.Default.FWPath = txtVEXosPath.Text = ofd.FileName;
                Settings.Default.Save();
            }
        }
        private void cmdInstallVEXos_Click(object sender, EventArgs e)
        {
            // Nothing happens for a missing file or a package that does not match the brain's
            // hardware version.
            if (!File.Exists(txtVEXosPath.Text))
            {
                return;
            }

            if(!ValidateFWFile(devInfo.HarwareVersion == 2, txtVEXosPath.Text))
            {
                return;
            }

            // This must come before StartUpdate, which downloads currentFWFile. deviceTimer_Tick
            // skips V2SelectUI, so the chosen file stays current until one of the UI buttons
            // starts the update.
            setLatestFWFileFromFile(txtVEXosPath.Text);

            if (devInfo.HarwareVersion == 2)
            {
                state = UIState.V2SelectUI;
                UpdateUI();
            }
            else
            {
                // A V1 brain has no UI choice, so the update starts at once without the graphical
                // UI and without skipping firmware.
                StartUpdate(false, false);
            }
        }

        private void pbBotName_Click(object sender, EventArgs e)
        {
            // Copies the brain name from the last device tick into the text box.
            txtRobotname.Text = botName;

        }


        private void lblState_Click(object sender, EventArgs e)
        {
            if (Token)
            {
                // Stops device polling so the tick does not overwrite the state chosen by hand.
                // Only the Load handler starts it again.
                deviceTimer.Stop();
                if (((MouseEventArgs)e).Button == MouseButtons.Right)
                {
                    // A right click goes back one state and wraps from the first state to
                    // V2AdvUpToDate. A left click goes forward and wraps after V2AdvUpToDate to
                    // WebSearch.
                    if ((int)state > (int)UIState.WebSearch)
                    {
                        // For example, a right click on WebSearch wraps to V2AdvUpToDate.
                        state -= 1;
                    }
                    else
                    {
                        state = UIState.V2AdvUpToDate;
                    }
                }
                if (((MouseEventArgs)e).Button == MouseButtons.Left)
                {
                    if ((int)state < (int)UIState.V2AdvUpToDate)
                    {
                        state += 1;
                    }
                    else
                    {
                        state = UIState.WebSearch;
                    }
                }
                UpdateUI();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Available only in token mode. The two buttons switch the device download mode on and
            // off.
            VEXIQCDCLibWrapper.SetDeviceDownloadMode(true);
        }
        private void button2_Click(object sender, EventArgs e)
        {
            VEXIQCDCLibWrapper.SetDeviceDownloadMode(false);
        }

        /// <summary>
        /// Shows the texts and controls of the current state.
        /// </summary>
        private void UpdateUI()
        {
            bool updating = state == UIState.V1AdvUpdating || state == UIState.V2AdvUpdating;
            bool upToDate = state == UIState.V1AdvUpToDate || state == UIState.V2AdvUpToDate;
            // One text per UIState, in declaration order: 13 entries for 13 values.
            string[] infoTexts =
            {
                Resources.strWebSearch, Resources.strNoWeb, Resources.strUtilNeedsUpdate, Resources.strUtilUpdateDownloading,
                Resources.strDownloadError, Resources.strConnectDevice, Resources.strSelectUI, Resources.strUpdateingVEXos,
                Resources.strUpdateingVEXos, Resources.strLostPower, Resources.strLostPower, Resources.strUpToDate, Resources.strUpToDate
            };
            // One text per state from NoWeb to DownloadError. For example, UtilUpdateDownloading
            // minus NoWeb is 2, which selects the Cancel text.
            string[] mainButtonTexts = { Resources.strWorkOffline, Resources.strDownloadUpdate, Resources.strCancel, Resources.strOK };
            lblInfo1.Text = lblAdvancedScreen.Text = infoTexts[(int)state];
            // The main button is visible only in those four states, which keeps the index above in
            // range.
            cmdMainButton.Visible = state >= UIState.NoWeb && state <= UIState.DownloadError;
            cmdMainButton.Text = cmdMainButton.Visible ? mainButtonTexts[state - UIState.NoWeb] : string.Empty;
            cmdTextUI.Visible = cmdGraphicalUI.Visible = state == UIState.V2SelectUI;
            progBrainUpdate.Visible = progAdvBrainUpdate.Visible = updating;
            txtVEXosPath.Visible = cmdBrowse.Visible = cmdInstallVEXos.Visible = upToDate;
            // In the up-to-date states, the unlock link shows until the grid has rows, and then
            // the grid shows in its place.
            lblUnlock.Visible = upToDate && dgvPrivateBeta.Rows.Count == 0;
            dgvPrivateBeta.Visible = upToDate && dgvPrivateBeta.Rows.Count > 0;
            pnlAdvanced.Visible = advancedMode;
            lblState.Visible = button1.Visible = button2.Visible = Token;
            lblState.Text = state.ToString();
            // StatusTimer runs only while updating or while waiting after a lost brain.
            StatusTimer.Enabled = updating || state == UIState.V1AdvLostPower || state == UIState.V2AdvLostPower;
            if (!StatusTimer.Enabled)
            {
                lblInfo1.ForeColor = Color.Black;
                // Clearing dldPort stops any picture from staying blue or flashing after an
                // update.
                dldPort = 0;
            }
        }

        /// <summary>
        /// Reads the server's catalogs and downloads the latest package of each product off the UI
        /// thread.
        /// </summary>
        private void SearchWeb()
        {
            // All downloads run on a pool thread so the window stays responsive. Any failure
            // discards the whole result, so the packages arrive for both IQ and IQ2 or for
            // neither.
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                Dictionary<string, string> files = new Dictionary<string, string>();
                Version utilVersion = null;
                try
                {
                    // new Version throws on text it cannot parse, and that is handled the same way
                    // as a network error.
                    utilVersion = new Version(VEXDownloader.DownloadString(Settings.Default.ServerURL + "utility/catalog.txt").Trim());
                    foreach (string code in new[] { "IQ", "IQ2" })
                    {
                        // Each product's catalog holds a package name. For example, a name N for
                        // IQ2 is downloaded to the temp folder as winVEXOSUtil\IQ2\N.vexos.
                        string name = VEXDownloader.DownloadString(Settings.Default.ServerURL + code + "/catalog.txt").Trim();
                        // CreateDirectory also returns an existing folder, so repeated searches
                        // reuse it.
                        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "winVEXOSUtil", code)).FullName;
                        files[code] = Path.Combine(folder, name + ".vexos");
                        VEXDownloader.DownloadFile(Settings.Default.ServerURL + code + "/" + name + ".vexos", files[code]);
                    }
                }
                catch (Exception exc)
                {
                    VEXIQCDCLibWrapper.LogError(string.Format("Web search failed: {0}", exc.Message));
                    files = null;
                }
                // The result is posted to the UI thread because WebSearchDone changes controls and
                // form state.
                BeginInvoke((MethodInvoker)delegate { WebSearchDone(files, utilVersion); });
            });
        }

        /// <summary>
        /// A failed search gives NoWeb and tries again in 10 seconds. The result is dropped when the
        /// main button has already gone on offline.
        /// </summary>
        private void WebSearchDone(Dictionary<string, string> files, Version utilVersion)
        {
            if (state != UIState.WebSearch && state != UIState.NoWeb)
            {
                return;
            }
            if (files == null)
            {
                // The timer is created once and reused. Its tick stops it before searching, so
                // each failure schedules one retry.
                if (retryTimer == null)
                {
                    retryTimer = new Timer(components) { Interval = 10000 };
                    retryTimer.Tick += delegate { retryTimer.Stop(); SearchWeb(); };
                }
                retryTimer.Start();
                state = UIState.NoWeb;
            }
            else
            {
                latestFWFiles = files;
                latestUtilVersion = utilVersion;
                // A server version newer than this assembly leads to UtilNeedsUpdate. An equal or
                // older version goes on to ConnectDevice. utilVersion is never null here, since
                // the files are only kept after it parsed.
                state = utilVersion > Assembly.GetExecutingAssembly().GetName().Version ? UIState.UtilNeedsUpdate : UIState.ConnectDevice;
            }
            UpdateUI();
        }

        /// <summary>
        /// Downloads the newer version of this program into the temp path, starts it and closes.
        /// </summary>
        private void downloadUpdateFile()
        {
            state = UIState.UtilUpdateDownloading;
            UpdateUI();
            // The file is named after the server version, so each version gets its own executable
            // in the temp path.
            string file = Path.Combine(Path.GetTempPath(), latestUtilVersion + ".exe");
            VEXDownloader.DownloadFileAsync(Settings.Default.ServerURL + "utility/" + latestUtilVersion + ".exe", file, (sender, e) =>
            {
                // An abort keeps the state that the main button set.
                if (e.Cancelled)
                {
                    return;
                }
                Exception error = e.Error;
                if (error == null)
                {
                    try
                    {
                        // The form closes only after the new program has started. A failure to
                        // start is reported like a failed download.
                        Process.Start(file);
                        Close();
                        return;
                    }
                    catch (Exception exc)
                    {
                        error = exc;
                    }
                }
                VEXIQCDCLibWrapper.LogError(string.Format("Utility update failed: {0}", error.Message));
                state = UIState.DownloadError;
                UpdateUI();
            });
        }

        /// <summary>
        /// Watches the brain from ConnectDevice on: checks it against the package of its product and
        /// starts or offers an update, follows an update to its end, and notices a lost brain.
        /// </summary>
        private void deviceTimer_Tick(object sender, EventArgs e)
        {
            // States before ConnectDevice belong to the web search. In V2SelectUI the user must
            // pick a UI, so the tick leaves that state alone.
            if (state < UIState.ConnectDevice || state == UIState.V2SelectUI)
            {
                return;
            }
            VEXIQCDCLibWrapper.DeviceInfo info;
            bool brainSeen = VEXIQCDCLibWrapper.GetDeviceInfo(out info);
            if (state == UIState.V1AdvUpdating || state == UIState.V2AdvUpdating)
            {
                // A brain that disappears during an update moves to the matching lost-power state.
                // DLD_DONE returns to ConnectDevice so that the next tick checks the brain again.
                if (!brainSeen)
                {
                    state = state == UIState.V1AdvUpdating ? UIState.V1AdvLostPower : UIState.V2AdvLostPower;
                }
                else if (VEXIQCDCLibWrapper.GetDldState() == VEXIQCDCLibWrapper.DownloadState.DLD_DONE)
                {
                    state = UIState.ConnectDevice;
                }
            }
            else if (state == UIState.V1AdvLostPower || state == UIState.V2AdvLostPower)
            {
                // From a lost-power state, the tick waits for the brain to return and then checks
                // it again.
                if (brainSeen)
                {
                    state = UIState.ConnectDevice;
                }
            }
            else if (!brainSeen)
            {
                state = UIState.ConnectDevice;
            }
            else
            {
                devInfo = info;
                botName = info.Name;
                string file;
                // The package is chosen by the brain's product code. With no package for the code,
                // whether offline or for an unknown product, the brain counts as up to date.
                bool known = latestFWFiles.TryGetValue(VEXProducts.GetProdCode(info.ProductID, info.HarwareVersion), out file);
                // The package is parsed again only when the chosen file changes. This also
                // replaces a file picked with the browse button once the brain is checked again.
                if (known && file != currentFWFile)
                {
                    setLatestFWFileFromFile(file);
                }
                // checkDeviceUpToDate runs before the !known test, so the pictures are redrawn
                // even when no package is known.
                if (checkDeviceUpToDate(devInfo) || !known)
                {
                    state = info.HarwareVersion == 2 ? UIState.V2AdvUpToDate : UIState.V1AdvUpToDate;
                }
                else if (info.HarwareVersion == 2)
                {
                    state = UIState.V2SelectUI;
                }
                else
                {
                    StartUpdate(false, false);
                    // StartUpdate already calls UpdateUI, so the tick returns early.
                    return;
                }
            }
            UpdateUI();
        }

        /// <summary>
        /// Downloads currentFWFile, so the package must be set first. The state follows the
        /// hardware version of the last brain seen.
        /// </summary>
        private void StartUpdate(bool graphicalUI, bool skipFirmware)
        {
            VEXIQCDCLibWrapper.StartDownload(currentFWFile, graphicalUI, skipFirmware);
            state = devInfo.HarwareVersion == 2 ? UIState.V2AdvUpdating : UIState.V1AdvUpdating;
            UpdateUI();
        }

        /// <summary>
        /// True for a package that parses and is for the brain's hardware.
        /// </summary>
        private bool ValidateFWFile(bool isV2, string file)
        {
            VEXOSFileManager vexManager = new VEXOSFileManager();
            try
            {
                // A hardware version of 2 is required for a V2 brain and 1 otherwise. A package
                // that throws while parsing also fails.
                return vexManager.ParseZip(file) && vexManager.HardwareVersion == (isV2 ? 2 : 1);
            }
            catch (Exception exc)
            {
                VEXIQCDCLibWrapper.LogError(string.Format("Invalid package file: {0} Error: {1}", file, exc.Message));
                return false;
            }
        }

        /// <summary>
        /// Makes the file the package to check against. A package that does not parse leaves the
        /// versions at 0, which counts any brain as current.
        /// </summary>
        private void setLatestFWFileFromFile(string file)
        {
            VEXOSFileManager vexManager = new VEXOSFileManager();
            // The path is stored before parsing, so even a file that fails to parse becomes the
            // current package.
            currentFWFile = file;
            try
            {
                vexManager.ParseZip(file);
            }
            catch (Exception exc)
            {
                VEXIQCDCLibWrapper.LogError(string.Format("Error parsing package file: {0} Error: {1}", file, exc.Message));
            }
            currentMajor = vexManager.SystemMajorVersion;
            currentMinor = vexManager.SystemMinorVersion;
            currentBuild = vexManager.SystemBuildVersion;
            currentBeta = vexManager.SystemBetaVersion;
        }

        /// <summary>
        /// Reads the names of the private beta packages with the sign-in's credentials.
        /// </summary>
        private bool syncPrivateBetaCatalogs(string code)
        {
            try
            {
                // The catalog is split into lines with blank lines dropped, replacing any earlier
                // list for this code. For example, "a\r\nb\r\n" gives "a" and "b".
                privateBetaPackages[code] = VEXDownloader.DownloadString(Settings.Default.ServerURL + "private/" + code + "/catalog.txt")
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                return true;
            }
            catch (Exception exc)
            {
                VEXIQCDCLibWrapper.LogError(string.Format("Private beta catalog failed: {0}", exc.Message));
                return false;
            }
        }

        private void fillPrivateBetaGrid(string code)
        {
            // Called only after syncPrivateBetaCatalogs succeeded for the same code, so the key is
            // present. The grid is rebuilt with one row per package name.
            dgvPrivateBeta.Rows.Clear();
            foreach (string name in privateBetaPackages[code])
            {
                dgvPrivateBeta.Rows.Add(name);
            }
            dgvPrivateBeta.Visible = true;
            lblUnlock.Visible = false;
        }

        private void SetTooltip(Control control, string text)
        {
            toolTip.SetToolTip(control, text);
        }

        private string GetIQDeviceTypeName(VEXIQCDCLibWrapper.DeviceID id)
        {
            // Maps a device type to its localized name. Any type not listed gets the
            // unknown-device text.
            switch (id)
            {
                case VEXIQCDCLibWrapper.DeviceID.IQ_MOTOR:
                    return Resources.strMotor;
                case VEXIQCDCLibWrapper.DeviceID.IQ_LED:
                    return Resources.strTouchLED;
                case VEXIQCDCLibWrapper.DeviceID.IQ_RGB:
                    return Resources.strColorSensor;
                case VEXIQCDCLibWrapper.DeviceID.IQ_BUMPER:
                    return Resources.strBumper;
                case VEXIQCDCLibWrapper.DeviceID.IQ_GYRO:
                    return Resources.strGyro;
                case VEXIQCDCLibWrapper.DeviceID.IQ_SONAR:
                    return Resources.strDistanceSensor;
                case VEXIQCDCLibWrapper.DeviceID.IQ_VISION:
                    return Resources.strVisionSensor;
                default:
                    return Resources.strUnknownDevice;
            }
        }
    }
}
