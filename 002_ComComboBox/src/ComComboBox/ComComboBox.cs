/*
 * A drop-down that lists the serial devices for a SerialPort it is given and points that port at
 * the device the user picks. Opening the list closes the port, reloads device names through
 * ManagedDevices and widens the list to fit the longest name. Closing it with the first entry, or
 * with no port set, resets the selection. Otherwise the chosen name is turned into a port name,
 * and the port is opened, then either closed again or left open and announced through
 * DropDownClosedAfter, depending on autoComOpenFlag.
 */
using ManagedDevices;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace ComComboBox
{
	public class ComComboBox : ComboBox
    {
        /// <summary>
        /// Supplied by the caller through the constructor or setComSerialPort and may stay null, in
        /// which case only the first entry is ever offered.
        /// </summary>
        private SerialPort comComPort = null;
        private void initComComboBox()
        {
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Items.Add("Disconect");
            this.DropDown += ComComboBox_DropDown;
            this.DropDownClosed += ComComboBox_DropDownClosed;
        }

        /// <summary>
        /// Maps each display name to its port name; rebuilt on every drop-down and read back when
        /// the list closes.
        /// </summary>
        private Dictionary<string, string> comDevices = new Dictionary<string, string>();

        public ComComboBox()
        {
            initComComboBox();
        }
        public ComComboBox(SerialPort serialPort)
        {
            this.comComPort = serialPort;
            initComComboBox();
        }

        public void setComSerialPort(SerialPort serialPort)
        {
            this.comComPort = serialPort;
        }

        private void ComComboBox_DropDown(object sender, EventArgs e) 
        {
            // Index 0 holds "Disconect" after every rebuild, which is what the SelectedIndex == 0
            // checks rely on.
            this.Items.Clear();
            this.Items.Add("Disconect");

            if (this.comComPort == null)
            {
                this.SelectedIndex = 0;
                return;
            }
            // Released before enumeration so the port can be renamed and reopened after the user
            // picks.
            this.comComPort.Close();

            
            ManagedDevices.ManagedDevices mangedDevices = new ManagedDevices.ManagedDevices();

            this.comDevices = mangedDevices.GetComportDeviceNames();
            Font comboFont = this.Font;
            Size size = new Size();
            // Starting from the control's own width keeps the list at least as wide as the box,
            // e.g. box 120 px and longest name 180 px gives 180.
            int longWidth = this.Width;

            foreach(string key in this.comDevices.Keys)
            {
                this.Items.Add(key);
                size = TextRenderer.MeasureText(key, comboFont);
                if (longWidth < size.Width)
                    longWidth = size.Width;
            }
            this.DropDownWidth = longWidth;

            
        }

		/// <summary>
		/// Shared by user disconnect, both failure paths and comCloseFunc.
		/// </summary>
		private void setDropDownClosedErrer()
		{
			this.SelectedIndex = 0;
			this.comComPort?.Close();
		}

		public void comCloseFunc()
		{
			this.setDropDownClosedErrer();
		}

        private void ComComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (this.comComPort == null)
            {
                this.SelectedIndex = 0;
                return;
            }

            if (this.SelectedIndex == 0)
            {
                this.setDropDownClosedErrer();
                return;
            }

            try
            {
                // An unknown key throws and falls through to the fallback below.
                string comKey = this.SelectedItem.ToString();
                this.comComPort.PortName = this.comDevices[comKey];
                
            }
            catch
            {
                // Fallback takes the item text itself as a port name; if the PortName setter
                // rejects it as well, the user is told and the selection is reset.
                try
                {
                    string str = this.SelectedItem.ToString();
                    this.comComPort.PortName = str;
                }
                catch
                {
                    MessageBox.Show("Please serect device", "ERRER", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					this.setDropDownClosedErrer();
                    return;
                }
            } 
            
            try
            {
                // A busy or missing device makes Open throw, which resets the selection.
                this.comComPort.Open();
            }
            catch
            {
				MessageBox.Show("Device not open");
				this.setDropDownClosedErrer();
                return;
            }

			// With the flag off, the open only checks that the device can be opened.
			if(this.autoComOpenFlag == false)
			{
				this.comComPort.Close();
				return;
			}
            // Subscribers are notified only while the port is open.
            this.OnDropDownClosedAfter(e);
        }

        public bool autoComOpenFlag { get; set; }
        public event EventHandler DropDownClosedAfter;
        protected virtual void OnDropDownClosedAfter(EventArgs e)
        {
            if (this.DropDownClosedAfter != null)
                this.DropDownClosedAfter(this, e);
        }
    }
}
