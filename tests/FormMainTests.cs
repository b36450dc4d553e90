/*
 * Drives the logger form end to end against device files: each test gets a fresh temporary folder
 * named in DBW_DEVICES, writes device files into it, then reaches the form's private controls and
 * methods through reflection. Recording and list changes show up only after the triggering call
 * returns, so tests poll with waitFor until a label, button or row changes. Deleting a device file
 * unplugs it, which both the device list and a running recording are expected to notice.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DbwLogger;
using Xunit;

public class FormMainTests : IDisposable
{
    private readonly String folder_ = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// Name and version lines come first, then eight messages on channels 0 to 7 and three bus
    /// errors: rx on channels 0 and 2, and tx on channels 2 and 6, so each error total ends at 2.
    /// </summary>
    private readonly String device_ = "CAN A\n1.0\n0 123 0102\n1 7FF AABB\nerr 0 rx\n2 10 00\n3 1A 01\n4 200 FF\nerr 2 rxtx\n5 201 EE\n6 300 11\n7 301 22\nerr 6 tx\n";

    public FormMainTests()
    {
        Directory.CreateDirectory(folder_);
        // UsbCanDevice.List reads this variable on every call, so every form in the test sees only
        // this folder.
        Environment.SetEnvironmentVariable("DBW_DEVICES", folder_);
    }

    public void Dispose()
    {
        Directory.Delete(folder_, true);
    }

    private static T get<T>(FormMain form, String name)
    {
        // A wrong field name makes GetField return null, and the call then throws.
        return (T)typeof(FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private static object call(FormMain form, String name, params object[] args)
    {
        // Static is included because packBusLocation is static, and Invoke ignores the form target
        // for static methods.
        return typeof(FormMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(form, args);
    }

    private static void waitFor(Func<bool> condition)
    {
        // Polls for up to ten seconds, pumping the message loop with DoEvents between checks; a
        // condition still unmet at the deadline fails the test with "timed out".
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    private static String text(FormMain form, String control)
    {
        return get<Control>(form, control).Text;
    }

    private FormMain start(String file)
    {
        FormMain form = new FormMain();
        form.Show();
        // A nonempty file name is also what lets Auto Record start a recording from refreshList.
        get<SaveFileDialog>(form, "saveFileDialog1").FileName = file;
        return form;
    }

    private void record(FormMain form)
    {
        Button record = get<Button>(form, "btnRecord");
        // Record can stay disabled until a device that answers Query is selected, so the click
        // waits for it.
        waitFor(() => record.Enabled);
        record.PerformClick();
    }

    [Fact]
    public void StartShowsMainWindow()
    {
        using (FormMain form = new FormMain())
        {
            form.Show();
            Assert.Equal("Drive-By-Wire Logger v2.0", form.Text);
            Assert.NotNull(form.Icon);
            Assert.Equal(3, get<ListView>(form, "listDevices").Columns.Count);
        }
    }

    [Fact]
    public void DeviceListFollowsPluggedDevices()
    {
        File.WriteAllText(Path.Combine(folder_, "1-4-7"), "CAN A\n1.0\n");
        File.WriteAllText(Path.Combine(folder_, "2-1-3"), "CAN B\n2.5\n");
        // An empty file is listed, but Query returns false, so its row keeps only the location
        // column.
        File.WriteAllText(Path.Combine(folder_, "3-1-1"), "");
        using (FormMain form = start(Path.Combine(folder_, "out.dbw")))
        {
            ListView list = get<ListView>(form, "listDevices");
            Button record = get<Button>(form, "btnRecord");
            Assert.Equal(new[] { "1:4:7", "CAN A", "1.0" }, new[] { list.Items[0].SubItems[0].Text, list.Items[0].SubItems[1].Text, list.Items[0].SubItems[2].Text });
            Assert.Equal("CAN B", list.Items[1].SubItems[1].Text);
            // At startup refreshList selects only the first newly added row, since it selects one
            // new device per pass.
            Assert.Single(list.SelectedIndices);

            // A device that answers nothing keeps its single column and cannot be recorded.
            list.Items[2].Selected = true;
            Assert.Single(list.Items[2].SubItems);
            Assert.False(record.Enabled);
            list.Items[1].Selected = true;
            Assert.True(record.Enabled);

            File.Delete(Path.Combine(folder_, "2-1-3"));
            // The list changes only on a later refresh, so the test polls instead of checking at
            // once.
            waitFor(() => list.Items.Count == 2);
            Assert.False(list.Items.ContainsKey("2:1:3"));
            File.WriteAllText(Path.Combine(folder_, "4-2-9"), "CAN C\n3.0\n");
            waitFor(() => list.Items.ContainsKey("4:2:9"));
        }
    }

    [Fact]
    public void LocationStringGivesPackedLocation()
    {
        using (FormMain form = new FormMain())
        {
            Assert.Equal(call(form, "packBusLocation", (byte)12, (byte)200, (byte)7), call(form, "locationFromString", "12:200:7"));
            // 12:200:7 packs to 0x0CC807, while the swapped fields give 0x07C80C, so the order of
            // the fields matters.
            Assert.NotEqual(call(form, "packBusLocation", (byte)7, (byte)200, (byte)12), call(form, "locationFromString", "12:200:7"));
            // A string with two parts instead of three yields location 0.
            Assert.Equal(0u, call(form, "locationFromString", "12:200"));
        }
    }

    [Fact]
    public void RecordWritesCheckedChannelsUntilStop()
    {
        File.WriteAllText(Path.Combine(folder_, "1-4-7"), device_);
        String file = Path.Combine(folder_, "out.dbw");
        using (FormMain form = start(file))
        {
            // Unchecking this drops channel 4, the only line missing from the expected file, so
            // seven messages are written.
            get<CheckBox>(form, "cbRxPriv").Checked = false;
            record(form);
            // Error totals count every err line whatever the checkboxes say, so they reach 2 even
            // with a channel cleared.
            waitFor(() => text(form, "lblCountTotal") == "7" && text(form, "lblErrTxTotal") == "2");
            Assert.Equal("Recording into " + file, text(form, "txtStatus"));
            get<Button>(form, "btnStop").PerformClick();
            waitFor(() => get<Button>(form, "btnRecord").Enabled);

            Assert.Equal("Recording stopped", text(form, "txtStatus"));
            // IDs are written with {1:X}, so 0x10 prints as 10 and 0x7FF as 7FF, matching the
            // input text.
            Assert.Equal(new[] { "0 123 0102", "1 7FF AABB", "2 10 00", "3 1A 01", "5 201 EE", "6 300 11", "7 301 22" }, File.ReadAllLines(file));
            Assert.Equal(new[] { "2", "2", "1", "2" }, new[] { text(form, "lblCountHS2"), text(form, "lblCountPSCM"), text(form, "lblCountPriv"), text(form, "lblCountHS1") });
            Assert.Equal(new[] { "1", "1", "0", "0", "2" }, new[] { text(form, "lblErrRxHS2"), text(form, "lblErrRxPSCM"), text(form, "lblErrRxPriv"), text(form, "lblErrRxHS1"), text(form, "lblErrRxTotal") });
            Assert.Equal(new[] { "0", "1", "0", "1" }, new[] { text(form, "lblErrTxHS2"), text(form, "lblErrTxPSCM"), text(form, "lblErrTxPriv"), text(form, "lblErrTxHS1") });
        }
    }

    [Fact]
    public void AutoRecordRecordsPluggedDevice()
    {
        String file = Path.Combine(folder_, "auto.dbw");
        using (FormMain form = start(file))
        {
            // Checked before the device file exists, so the device is new on a later refresh
            // rather than at startup, which never records on its own.
            get<CheckBox>(form, "cbAutoRecord").Checked = true;
            File.WriteAllText(Path.Combine(folder_, "1-4-7"), device_);
            // All eight messages count here, since no channel checkbox is cleared.
            waitFor(() => text(form, "lblCountTotal") == "8");
            get<Button>(form, "btnStop").PerformClick();
            waitFor(() => get<Button>(form, "btnRecord").Enabled);
            Assert.Equal(8, File.ReadAllLines(file).Length);
        }
    }

    [Fact]
    public void RecordEndsWithStatusOnFailure()
    {
        File.WriteAllText(Path.Combine(folder_, "1-4-7"), device_);
        // The missing directory makes the StreamWriter constructor throw
        // DirectoryNotFoundException, an IOException, which threadRecord turns into this status.
        String missing = Path.Combine(folder_, "missing", "out.dbw");
        using (FormMain form = start(missing))
        {
            record(form);
            waitFor(() => text(form, "txtStatus") == "Could not write " + missing);
        }
        using (FormMain form = start(Path.Combine(folder_, "out.dbw")))
        {
            record(form);
            waitFor(() => text(form, "lblCountTotal") == "8");
            // Deleting the file makes the next Read return false, which ends the recording loop
            // with the unplugged status.
            File.Delete(Path.Combine(folder_, "1-4-7"));
            waitFor(() => text(form, "txtStatus") == "Device unplugged, recording stopped");
        }
    }
}
