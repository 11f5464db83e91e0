/*
 * Makes radio buttons that sit in different parents behave as one exclusive group.
 */
using Android.Widget;
using System;
using System.Collections.Generic;

namespace MelleDor.Helpers
{
    public class SeparatedRadioGroup
    {
        List<RadioButton> radios = new List<RadioButton>();

        public SeparatedRadioGroup(List<RadioButton> buttons)
        {
            radios = buttons;

            foreach (var b in radios)
            {
                b.Click += btn_Click;
            }
        }

        /// <summary>
        /// On any click every button is unchecked, through ClearCheck when its parent is a
        /// RadioGroup or directly otherwise, and then the clicked button is checked, so only it
        /// stays checked across all groups.
        /// </summary>
        void btn_Click (object sender, EventArgs e)
        {
            foreach (var b in radios)
            {
                var parent = b.Parent;

                if (parent is RadioGroup) {
                    ((RadioGroup)parent).ClearCheck();
                } else {
                    b.Checked = false;
                }
            }

            if (sender is RadioButton)
            {
                var radioButton = (RadioButton)sender;
                radioButton.Checked = true;
            }
        }
    }
}
