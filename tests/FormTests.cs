/*
 * Exercises the main form through reflection, without its load handler, in a fresh temp folder.
 * That folder holds the brain description file named by VEXIQ_DEVICE and the zipped packages.
 * Tests rewrite or delete the brain file, set the private state enum, then fire timer or button
 * handlers by name and check the resulting state and controls. The helpers share the one form and
 * folder, and xUnit builds a new instance, form and folder for each test, so tests only share
 * statics such as settings, downloader credentials and library flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using winVEXOSUtil.Properties;
using Xunit;

namespace winVEXOSUtil.Tests
{
    // Drives the form as the program joins it, against the stand-in brain and the stand-in server.
    public class FormTests : IDisposable
    {
        const string V2Package = "[VEXOS]\nVersion=2.1.0.3\nHardware=2\n[IQ_SMARTRADIO]\nFirmware=1.3.7\n[IQ_CONTROLLER]\nFirmware=1.2.2\n[IQ_MOTOR]\nFirmware=1.6.0\nBootloader=2.0.0\n";
        const string V2Brain = "HarwareVersion=2\nProductID=1\nName=TestBot\nRadio=Radio_Smart 3 7\nController=2 2\nControllerRadio=Radio_Smart 3 7\nPort1=IQ_MOTOR 6 0 RAM 2\nSystem=";
        /// <summary>
        /// Each test instance gets its own randomly named temp folder, so brain.txt and package
        /// files never collide between tests.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly frmMiniMainForm form = new frmMiniMainForm();

        public FormTests()
        {
            // The variable is set before Show so the form's device timer reads brain.txt from this
            // folder; deleting that file is how tests unplug the brain.
            Environment.SetEnvironmentVariable("VEXIQ_DEVICE", Path.Combine(dir, "brain.txt"));
            // Delegates compare equal by target and method, so a freshly created delegate for
            // frmMiniMainForm_Load unsubscribes the original and Show skips the load logic.
            form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "frmMiniMainForm_Load");
            form.Show();
        }

        public void Dispose()
        {
            // The form is disposed before the folder is deleted recursively, which removes
            // brain.txt and every package written by the test.
            form.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Only non-public instance fields are searched; an unknown name makes GetField return
        /// null, so Get and State fail on that name.
        /// </summary>
        FieldInfo Field(string name) => typeof(frmMiniMainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Returning dynamic lets tests read control properties such as Visible or Rows without
        /// casts.
        /// </summary>
        dynamic Get(string name) => Field(name).GetValue(form);
        object Call(string name, params object[] args) => typeof(frmMiniMainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        /// <summary>
        /// Handlers are invoked with a null sender and EventArgs.Empty, matching the (object,
        /// EventArgs) signature.
        /// </summary>
        void Click(string handler) => Call(handler, null, EventArgs.Empty);
        void Tick() => Click("deviceTimer_Tick");
        void Brain(string text) => File.WriteAllText(Path.Combine(dir, "brain.txt"), text);

        string State
        {
            // The enum's name is returned, so tests compare states as plain strings.
            get { return Get("state").ToString(); }
            // The name is parsed into the field's own enum type, and UpdateUI is called so
            // controls reflect the forced state before the next step.
            set { Field("state").SetValue(form, Enum.Parse(Field("state").FieldType, value)); Call("UpdateUI"); }
        }

        /// <summary>
        /// Writes a zip holding only manifest.ini; with a code it also becomes the form's latest
        /// package for that key, without one it is used only by path.
        /// </summary>
        string Package(string manifest, string code = null)
        {
            string file = Path.Combine(dir, Path.GetRandomFileName());
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("manifest.ini").Open()))
            {
                writer.Write(manifest);
            }
            if (code != null)
            {
                ((Dictionary<string, string>)Get("latestFWFiles"))[code] = file;
            }
            return file;
        }

        static void Until(Func<bool> done, Action step)
        {
            // Polls at most 20 seconds, sleeping 100 ms between steps; the final Assert fails the
            // test if done is still false at the deadline.
            for (DateTime end = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < end; Thread.Sleep(100))
            {
                step();
            }
            Assert.True(done());
        }

        [Fact]
        public void AdvancedScreenShowsBrainAgainstPackage()
        {
            Field("advancedMode").SetValue(form, true);
            Package(V2Package, "IQ2");
            Brain(V2Brain + "2.1.0.3\nRadioConnection=true\nPort4=IQ_GYRO 1 0 FLASH 1\nPort9=IQ_LED 1 0 RAM 1\n");
            State = "ConnectDevice";
            Tick();
            Assert.Equal("V2AdvUpToDate", State);
            PictureBox[] ports = Get("portImages");
            // One character per port picture box, "1" when visible, so the whole port row is
            // checked in order.
            Assert.Equal("100111001000", string.Concat(ports.Select(p => p.Visible ? "1" : "0")));
            Assert.Equal(Resources.strMotor, Get("toolTip").GetToolTip(ports[0]));
            Assert.Contains(Resources.strSmartRadio, Get("toolTip").GetToolTip(Get("pbAdvBrain")));
            Assert.True(Get("lblTetherRequired").Visible);

            File.Delete(Path.Combine(dir, "brain.txt"));
            Tick();
            Assert.Equal("ConnectDevice", State);

            Package(V2Package.Replace("2.1.0.3", "3.0.0.0"), "IQ2");
            Brain(V2Brain.Replace("RAM 2", "RAM 1") + "3.0.0.0\n");
            Tick();
            Assert.Equal("V2SelectUI", State);
        }

        [Fact]
        public void V1BrainUpdatesByItselfWithProgress()
        {
            Package(V2Package.Replace("Hardware=2", "Hardware=1"), "IQ");
            Brain(V2Brain.Replace("HarwareVersion=2", "HarwareVersion=1") + "2.0.9.0\n");
            State = "ConnectDevice";
            Tick();
            Assert.Equal("V1AdvUpdating", State);
            int progress = 0;
            Until(() => State == "V1AdvUpToDate", () =>
            {
                Click("StatusTimer_Tick");
                // The highest progress value seen is kept, because the bar may be reset once the
                // update finishes.
                progress = Math.Max(progress, Get("progAdvBrainUpdate").Value);
                Tick();
            });
            Assert.True(progress > 0);
        }

        [Fact]
        public void LostPowerBlinksAndResumes()
        {
            Package(V2Package, "IQ2");
            Brain(V2Brain + "2.0.9.0\n");
            State = "ConnectDevice";
            Tick();
            Assert.Equal("V2SelectUI", State);
            Click("cmdGraphicalUI_Click");
            Assert.Equal("V2AdvUpdating", State);

            File.Delete(Path.Combine(dir, "brain.txt"));
            Tick();
            Assert.Equal("V2AdvLostPower", State);
            // The library must be idle before StatusTimer_Tick is driven, otherwise the blink
            // check could race the ending download.
            Until(() => VEXIQCDCLibWrapper.GetDldState() == VEXIQCDCLibWrapper.DownloadState.DLD_IDLE, () => { });
            Click("StatusTimer_Tick");
            object color = Get("lblInfo1").ForeColor;
            Click("StatusTimer_Tick");
            // Two consecutive status ticks must give different label colours, which is how the
            // blink is observed.
            Assert.NotEqual(color, Get("lblInfo1").ForeColor);

            Brain(V2Brain + "2.0.9.0\n");
            // Restoring the brain takes two ticks: the first returns to ConnectDevice, the second
            // reads the brain again and offers the update.
            Tick();
            Assert.Equal("ConnectDevice", State);
            Tick();
            Assert.Equal("V2SelectUI", State);
        }

        [Fact]
        public void WebSearchFindsPackagesOrGoesOffline()
        {
            State = "WebSearch";
            Call("SearchWeb");
            // Application.DoEvents as the step processes the form's pending messages while the
            // search runs.
            Until(() => State != "WebSearch", Application.DoEvents);
            Assert.Equal("ConnectDevice", State);
            Assert.True(File.Exists(Get("latestFWFiles")["IQ2"]));

            string server = Settings.Default.ServerURL;
            // Nothing listens on localhost port 1, so the search fails and the form falls back to
            // NoWeb.
            Settings.Default["ServerURL"] = "http://localhost:1/";
            State = "WebSearch";
            Call("SearchWeb");
            Until(() => State != "WebSearch", Application.DoEvents);
            // The setting is restored before asserting, so a failed assertion cannot leave the bad
            // URL for later tests.
            Settings.Default["ServerURL"] = server;
            Assert.Equal("NoWeb", State);
            Assert.True(Get("cmdMainButton").Visible);
            Click("cmdMainButton_Click");
            Assert.Equal("ConnectDevice", State);
        }

        [Fact]
        public void UtilityDownloadFailsOrIsCancelled()
        {
            Field("latestUtilVersion").SetValue(form, new Version(9, 9, 9, 9));
            State = "UtilNeedsUpdate";
            Click("cmdMainButton_Click");
            Assert.Equal("UtilUpdateDownloading", State);
            Until(() => State != "UtilUpdateDownloading", Application.DoEvents);
            Assert.Equal("DownloadError", State);
            Click("cmdMainButton_Click");
            Assert.Equal("ConnectDevice", State);

            State = "UtilNeedsUpdate";
            // The second click comes while the download is starting; after about 500 ms of message
            // pumping (10 × 50 ms) the form must be back at ConnectDevice.
            Click("cmdMainButton_Click");
            Click("cmdMainButton_Click");
            for (int i = 0; i < 10; i++, Thread.Sleep(50))
            {
                Application.DoEvents();
            }
            Assert.Equal("ConnectDevice", State);
        }

        [Fact]
        public void InstallChecksThePackageHardware()
        {
            Brain(V2Brain + "2.1.0.3\n");
            State = "ConnectDevice";
            Tick();
            TextBox path = Get("txtVEXosPath");
            path.Text = Path.Combine(dir, "missing.vexos");
            Click("cmdInstallVEXos_Click");
            // A hardware 1 package against this hardware 2 brain must leave the state at
            // V2AdvUpToDate.
            path.Text = Package(V2Package.Replace("Hardware=2", "Hardware=1"));
            Click("cmdInstallVEXos_Click");
            Assert.Equal("V2AdvUpToDate", State);
            path.Text = Package(V2Package.Replace("2.1.0.3", "2.2.0.0"));
            Click("cmdInstallVEXos_Click");
            Assert.Equal("V2SelectUI", State);
            Assert.Equal(path.Text, Get("currentFWFile"));
            // currentMinor is taken from the chosen package, 2 from version 2.2.0.0.
            Assert.Equal(2, Get("currentMinor"));
        }

        [Fact]
        public void SignInUnlocksPrivateBeta()
        {
            // Credentials are static on VEXDownloader, so they are reset to null after use to keep
            // them out of other tests.
            VEXDownloader.Credentials = new NetworkCredential("tester", "wrong");
            Assert.False((bool)Call("syncPrivateBetaCatalogs", "IQ2"));
            VEXDownloader.Credentials = new NetworkCredential("tester", "beta123");
            Assert.True((bool)Call("syncPrivateBetaCatalogs", "IQ2"));
            VEXDownloader.Credentials = null;
            State = "V2AdvUpToDate";
            Call("fillPrivateBetaGrid", "IQ2");
            Assert.Equal(2, Get("dgvPrivateBeta").Rows.Count);
            Assert.False(Get("lblUnlock").Visible);
        }

        [Fact]
        public void NameStepperAndDownloadMode()
        {
            Brain(V2Brain + "2.1.0.3\n");
            State = "ConnectDevice";
            Tick();
            Click("pbBotName_Click");
            Assert.Equal("TestBot", Get("txtRobotname").Text);
            Assert.False(Get("lblState").Visible);

            Field("Token").SetValue(form, true);
            State = "V2AdvUpToDate";
            // Button, clicks, x, y and wheel delta; only the button differs between the two calls.
            Call("lblState_Click", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.Equal("WebSearch", Get("lblState").Text);
            Call("lblState_Click", null, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
            Assert.Equal("V2AdvUpToDate", State);
            Assert.True(Get("button1").Visible);
            Click("button1_Click");
            // DownloadMode is a static library flag: button1 sets it and button2 clears it, so
            // this test ends with it off.
            Assert.True(VEXIQCDCLibWrapper.DownloadMode);
            Click("button2_Click");
            Assert.False(VEXIQCDCLibWrapper.DownloadMode);
        }

        [Fact]
        public void PackageFileRules()
        {
            VEXOSFileManager manager = new VEXOSFileManager();
            string notZip = Path.Combine(dir, "bad.vexos");
            File.WriteAllText(notZip, "not a zip");
            Assert.ThrowsAny<Exception>(() => manager.ParseZip(notZip));
            // A manifest holding only a motor section is rejected.
            Assert.False(manager.ParseZip(Package("[IQ_MOTOR]\nFirmware=1.6.0\n")));
            // BootloaderV2 is appended after the last section, [IQ_MOTOR], so the motor's
            // bootloader query with true reads 3.0.0 and returns major 3.
            Assert.True(manager.ParseZip(Package(V2Package + "BootloaderV2=3.0.0\n")));
            string name;
            int maj, min, bld;
            Assert.True(manager.GetDeviceBLInfo(VEXIQCDCLibWrapper.DeviceID.IQ_MOTOR, true, out name, out maj, out min, out bld));
            Assert.Equal(3, maj);
            Assert.False(manager.GetDeviceInfo(VEXIQCDCLibWrapper.DeviceID.IQ_GYRO, out name, out maj, out min, out bld));
        }
    }
}
