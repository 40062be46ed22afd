/*
 * Drives buttonImageViewClass on the tests' UI thread, through clicks and through setButtonData.
 * Each test checks both the bit pattern from getButtonData and the selected buttons, which are
 * read through reflection from the private buttonImages list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using buttonImage;
using Xunit;
using ButtonData = buttonImage.buttonImageViewClass.ButtonData;

namespace KRR5Maneger.Tests
{
    public class ButtonImageTests
    {
        /// <summary>
        /// Lists the buttons whose selectFlag is set, in the private list's order, as ButtonData
        /// values.
        /// </summary>
        static ButtonData[] Selected(buttonImageViewClass view) =>
            ((List<oneButtonImageClass>)typeof(buttonImageViewClass)
                .GetField("buttonImages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view))
            .Where(b => b.selectFlag).Select(b => (ButtonData)b.buttonNum).ToArray();

        [Fact]
        public void J7_NormalOnlyClicksCombineButtonsAndRaiseOneEventEach()
        {
            Manager.Run(() =>
            {
                using (var form = new Form { ClientSize = new System.Drawing.Size(400, 300) })
                {
                    var view = new buttonImageViewClass { Dock = DockStyle.Fill, mouseEnable = buttonImageViewClass.MouseEnableFlag.NormalOnly };
                    var clicks = new List<ButtonData>();
                    view.ButtonClick += (sender, button) => clicks.Add(button);
                    form.Controls.Add(view);
                    form.Show();
                    // Lets the form lay out the view at 400 by 300 first, since the click points
                    // are in its client coordinates.
                    Manager.Pump(200);

                    // Selecting Up and then Left is expected to select UpLeft as well and give
                    // 0x0009.
                    Manager.Click(view, 100, 138);  // Up
                    Manager.Click(view, 68, 170);   // Left
                    Assert.Equal(0x0009, view.getButtonData());
                    Assert.Equal(new[] { ButtonData.UpButton, ButtonData.LeftButton, ButtonData.UpLeftButton }, Selected(view));

                    // Clicking the combined button clears it and both of its parts; across all
                    // three clicks only three events are raised, so the automatic UpLeft selection
                    // raised none.
                    Manager.Click(view, 68, 138);   // UpLeft
                    Assert.Equal(0, view.getButtonData());
                    Assert.Empty(Selected(view));
                    Assert.Equal(new[] { ButtonData.UpButton, ButtonData.LeftButton, ButtonData.UpLeftButton }, clicks.ToArray());
                }
            });
        }

        [Fact]
        public void ButtonPatternSelectsEveryButtonWhoseBitsAreAllSet()
        {
            Manager.Run(() =>
            {
                var view = new buttonImageViewClass();
                // No window is needed: the pattern alone is expected to select Up, Left and
                // UpLeft.
                view.setButtonData(0x0009);
                Assert.Equal(new[] { ButtonData.UpButton, ButtonData.LeftButton, ButtonData.UpLeftButton }, Selected(view));
                Assert.Equal(0x0009, view.getButtonData());
            });
        }
    }
}
