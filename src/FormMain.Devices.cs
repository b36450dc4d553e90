using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UsbCan;

namespace DbwLogger
{
    public partial class FormMain
    {
        public FormMain()
        {
            device_thread_ = new DeviceThreads();
            InitializeComponent();
        }

        /// <summary>
        /// Bus in bits 16-23, port in bits 8-15 and address in bits 0-7.
        /// </summary>
        private static uint packBusLocation(byte bus, byte port, byte address)
        {
            return ((uint)bus << 16) | ((uint)port << 8) | address;
        }

        /// <summary>
        /// The plugged-in device at a packed location, or null when there is none.
        /// </summary>
        private static UsbCanDevice findDevice(uint location)
        {
            return UsbCanDevice.List().FirstOrDefault(d => packBusLocation(d.Bus, d.Port, d.Address) == location);
        }

        /// <summary>
        /// Keeps one row per plugged-in device, keyed by its "bus:port:address" location. Rows
        /// that stay keep their selection. With autoSelect and no row selected, a device plugged
        /// in since the last pass is selected; at startup every listed device counts as plugged
        /// in. Auto Record then records it as Record would, but not at startup, so a device that
        /// was already there is never recorded on its own.
        /// </summary>
        private void refreshList(bool autoSelect, bool startup)
        {
            List<String> locations = UsbCanDevice.List().Select(d => d.Bus + ":" + d.Port + ":" + d.Address).ToList();
            for (int i = listDevices.Items.Count - 1; i >= 0; i--)
            {
                if (!locations.Contains(listDevices.Items[i].Name))
                {
                    listDevices.Items.RemoveAt(i);
                }
            }

            bool select = autoSelect && listDevices.SelectedIndices.Count == 0;
            bool selected = false;
            foreach (String location in locations)
            {
                if (!listDevices.Items.ContainsKey(location))
                {
                    int index = listDevices.Items.Add(location, location, -1).Index;
                    refreshListItem(listDevices.Items, index, select && !selected);
                    selected = selected || select;
                }
            }

            if (selected && !startup && cbAutoRecord.Checked && saveFileDialog1.FileName.Length > 0)
            {
                btnRecord_Click(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fills the Device and Version columns from the device. One that answers nothing keeps
        /// only its location column. With select set, the row is also selected.
        /// </summary>
        private void refreshListItem(ListView.ListViewItemCollection items, int index, bool select)
        {
            ListViewItem item = items[index];
            while (item.SubItems.Count > 1)
            {
                item.SubItems.RemoveAt(1);
            }
            UsbCanDevice device = findDevice(locationFromString(item.Name));
            String name;
            String version;
            if (device != null && device.Query(out name, out version))
            {
                item.SubItems.Add(name);
                item.SubItems.Add(version);
            }
            if (select)
            {
                item.Selected = true;
            }
        }
    }
}
