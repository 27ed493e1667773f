/*
 * Modal dialog for choosing which mapped peripherals to use. On load it adds one checkbox per
 * peripheral in the serializer's current mapping. Show stores a callback and opens the dialog. OK
 * builds a new mapping from the checked boxes and passes it to that callback, while Cancel only
 * hides the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MiniRisc_IDE.Peripherals.Mapping;

namespace MiniRisc_IDE
{
    public partial class RegisterAddressForm : Form
    {
        private List<CheckBox> checkBoxes = new List<CheckBox>();
        private PeripheralsSelectedDelegate peripheralsSelectedDelegate;

        // predefined delegate declaration
        public delegate void PeripheralsSelectedDelegate(PeripheralMapping mapping);

        public RegisterAddressForm()
        {
            InitializeComponent();
          
        }

        /// <summary>
        /// Each checkbox sits 20 pixels below the previous one. For example, three peripherals get
        /// tops 0, 20 and 40, count ends at 60, and the form grows by 60 pixels.
        /// </summary>
        private void RegisterAddressForm_Load(object sender, EventArgs e)
        {
            PeripheralMapping mapping = PeripheralMappingSerializer.Instance.Mapping;

            int count = 0;
            foreach (PeripheralRegisterMapping m in mapping.Peripherals)
            {
                CheckBox check = new CheckBox();
                check.Parent = this.registersPanel;
                check.Text = m.PeripheralName;
                // The tag keeps the mapping object itself, so OK can collect selections without
                // matching by name.
                check.Tag = m;
                check.Top = count;
                check.AutoSize = true;
                count += 20;
                registersPanel.Controls.Add(check);
                checkBoxes.Add(check);
            }
            // The form grows by the list's height itself (auto-size does not under Mono), and the
            // anchored buttons move down below the list.
            AutoSize = false;
            Height += count;

        }

        /// <summary>
        /// The callback must be stored before ShowDialog, since OK invokes it while the dialog is
        /// open.
        /// </summary>
        public void Show(PeripheralsSelectedDelegate peripheralsSelectedDelegate)
        {
            this.peripheralsSelectedDelegate = peripheralsSelectedDelegate;
           
           
            
            this.ShowDialog();
        }

        /// <summary>
        /// Selections keep checkbox order, which is the mapping's order. If nothing is checked, an
        /// empty list is still passed to the callback.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            List<PeripheralRegisterMapping> selectedMapping = new List<PeripheralRegisterMapping>();
            foreach (CheckBox check in checkBoxes)
            {
                if (check.Checked)
                {
                    PeripheralRegisterMapping mapping = check.Tag as PeripheralRegisterMapping;
                    selectedMapping.Add(mapping);
                }
            }


            PeripheralMapping returnmapping = new PeripheralMapping();
            returnmapping.Peripherals = selectedMapping;

            peripheralsSelectedDelegate(returnmapping);

            this.Hide();
        }

        /// <summary>
        /// Closing this way never calls the callback, so the caller's mapping stays unchanged.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Hide();
        }
    }
}
