/*
 * Runs a window that polls a KRR device over one shared SerialPort through KRRClass's
 * BackgroundWorker, showing its button states in a button image view and four analog readings in
 * meters. It also lets the user detect or change the device's baud rate. Choosing a port probes
 * the baud rate and then starts polling, and the power button starts or cancels polling. Each
 * baud-rate probe or write first cancels a running worker and restarts it afterwards only if it
 * had been busy. Worker progress and completion handlers run on the UI thread and read their
 * results from fields of the KRRClass instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using AnalogMeter;
using buttonImage;
using KRR5Class;
using System.IO.Ports;


using ComComboBox;
using SynchronizeErrer = KRR5Class.KRRClass.SynchronizeErrer;

namespace KRR5Maneger
{
    public partial class KRR5Maneger : Form
    {
        private buttonImageViewClass buttonimage;
        private Analogmeter[] adMeter;
        /// <summary>
        /// This single port object is passed to comComboBox and assigned to krr.krrPort, so the
        /// combo box and krr both work through it.
        /// </summary>
        SerialPort serialport = new SerialPort();
        KRRClass krr;


        public KRR5Maneger()
        {
            InitializeComponent();
            System.Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            this.Text = "KRR-6FS Manager ver " + ver.ToString();

            // These must run after InitializeComponent, because they add controls to
            // krrTableLayoutPanel and size the meters from analogGroupBox.
            initButtonImage();
            initADMeter();

            krr = new KRRClass();

            comComboBox.setComSerialPort(serialport);

            krr.krrPort = serialport;
            // The port starts at 115200; brReadFunc later re-initialises it at whichever rate the
            // device answers.
            krr.initKrrPort(115200);

            comComboBox.SelectedIndex = 0;//デフォルト設定
            statusLabel.Text = "Please select COM port";

        }
        /*ボタンイメージの初期化*/
        private void initButtonImage()
        {
            buttonimage = new buttonImageViewClass();
            buttonimage.mouseEnable = buttonImageViewClass.MouseEnableFlag.PowerOnly;
            buttonimage.Location = new Point(0, 0);
            buttonimage.Dock = DockStyle.Fill;
            buttonimage.BackgroundImageLayout = ImageLayout.None;
            // Goes into the 400×300 cell at column 1, row 3, and fills it because Dock is Fill.
            krrTableLayoutPanel.Controls.Add(buttonimage, 1, 3);
            buttonimage.ButtonClick += new buttonImageViewClass.buttonImageClickEventHandler(buttonimage_ButtonClick);
            buttonimage.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);

        }
        /*アナログメータの初期化*/
        private void initADMeter()
        {
            adMeter = new Analogmeter[4];
            //1コントロールの幅、高さ
            int width = analogGroupBox.Width - 5;   //5ピクセル余裕を持たせる
            // With the designer size 120×390, each meter is 115 px wide and (390 − 20) / 4 = 92 px
            // high.
            int height = ((analogGroupBox.Height - 20) / 4);
            for (int i = 0; i < 4; i++)
            {
                adMeter[i] = new Analogmeter();
                // Stacks the meters downward from y = 15, so at 92 px each they sit at y = 15,
                // 107, 199 and 291.
                adMeter[i].Location = new Point(5, 15 + (height * i));
                adMeter[i].Size = new Size(width, height);
                adMeter[i].minDataValue = 0;
                // Readings are shown on a 0–128 scale; the progress handler writes krr.analogData
                // straight into dataValue without scaling.
                adMeter[i].maxDataValue = 128;
                adMeter[i].titleName = "PA" + (i + 1).ToString();
                adMeter[i].dataValue = 0;
                adMeter[i].titleColor = Color.FromArgb(90, 90, 150);
                adMeter[i].dataValueColor = Color.FromArgb(95, 110, 225);
                adMeter[i].dataNoneColor = Color.White;
                adMeter[i].lineColor = Color.Black;
                adMeter[i].mainScaleCount = 4;
                adMeter[i].subScaleCount = 16;
                adMeter[i].telltaleColor = Color.FromArgb(90, 90, 150);
                Font df = adMeter[i].Font;
                adMeter[i].titleFont = new Font(df, FontStyle.Bold);
            }

            analogGroupBox.Controls.AddRange(adMeter);

        }


        /*ポートがクローズされた時に通信の初期化を設定*/
        private void comComboBox_DropDownClosedAfter(object sender, EventArgs e)
        {
            // Runs after the user picks a port from the list. If neither baud rate gets an answer,
            // the port is closed and an error is shown. Otherwise polling is started if it is not
            // already running.
            if (brReadFunc() == false)
            {
                comClose();
                MessageBox.Show(this, "KRR not found!!", "ERRER", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // brReadFunc has already resumed polling that was running before the probe.
            if (krr.krrBackGraundWorker == null || krr.krrBackGraundWorker.IsBusy == false)
            {
                KRRBackGraundWorker_Start();
            }
        }

        /*ポートを閉じる*/
        private void comClose()
        {
            comComboBox.comCloseFunc();
        }


        /*ボタンの処理*/
        private void buttonimage_ButtonClick(object sender, buttonImageViewClass.ButtonData buttonNum)
        {
            // Only the power button is handled. The sender is cast to oneButtonImageClass, and its
            // selectFlag decides whether to start polling or to stop it and close the port.
            if (buttonNum == buttonImageViewClass.ButtonData.PowerButton) //パワーボタン
            {
                if ((sender as oneButtonImageClass).selectFlag == true) //パワーボタンが押された
                {
                    KRRBackGraundWorker_Start();
                    return;
                }

                KRRBackGraundCancel();
                comClose();
                return;
            }
        }

        /*KRR通信スレッドを開始する*/
        private void KRRBackGraundWorker_Start()
        {
            // Sets the power button to on before the worker starts, so the view matches the
            // polling state.
            buttonimage.powerButtonFlag = true;

            // Handlers are attached only when the worker is first created, so a reused worker is
            // never subscribed twice. RunWorkerAsync throws InvalidOperationException if the
            // worker is still busy, so callers must check IsBusy or cancel first.
            if (krr.krrBackGraundWorker == null)
            {
                krr.initKrrBackGraundWorker();
                krr.krrBackGraundWorker.ProgressChanged += new ProgressChangedEventHandler(krrBackGraundWorker_ProgressChanged);
                krr.krrBackGraundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(krrBackGraundWorker_RunWorkerCompleted);

                statusLabel.Text = "Get KRR Data START!!";
                krr.krrBackGraundWorker.RunWorkerAsync();
            }
            else
            {
                statusLabel.Text = "Get KRR Data START!!";
                krr.krrBackGraundWorker.RunWorkerAsync();

            }
        }

        /*ＫＲＲ通信スレッドを止める*/
        private void KRRBackGraundCancel()
        {
            if (krr.krrBackGraundWorker != null)
            {
                if (krr.krrBackGraundWorker.IsBusy == true)
                {
                    statusLabel.Text = "Data Read Cancel ";
                    // CancelAsync only requests a stop. The worker's DoWork code has to notice the
                    // request and return.
                    krr.krrBackGraundWorker.CancelAsync();

                    krr.krrBackGraundWorker.DoWork -= null;
                    // IsBusy is cleared only when the worker's completion is posted back to the UI
                    // thread, so this loop pumps messages until that happens. As a result
                    // krrBackGraundWorker_RunWorkerCompleted runs inside this loop before the
                    // method returns.
                    do
                    {
                        Application.DoEvents();
                    } while (krr.krrBackGraundWorker.IsBusy == true);

                }
            }
            return;

        }


        /*ＫＲＲ通信スレッド終了時の処理*/
        private void krrBackGraundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Every stop clears the button view, the power flag and all meters to 0, whatever the
            // reason for ending.
            buttonimage.setButtonAllOff();
            buttonimage.powerButtonFlag = false;
            for (int i = 0; i < adMeter.Length; i++)
            {
                adMeter[i].dataValue = 0;
            }
            buttonimage.Invalidate();

            // The reason for ending is read from krr.sendDataInfo. A receive failure or an ID
            // failure closes the port and shows a message box. An unknown value closes the port
            // and ignores any exception from the close.
            switch (krr.sendDataInfo)
            {
                case KRRClass.SynchronizeErrer.TRUE:     //終了が指示された終了処理
                    statusLabel.Text = "Stop KRR Data";
                    break;
                case KRRClass.SynchronizeErrer.ComPortNull:
                    statusLabel.Text = "No Com Port";
                    break;
                case KRRClass.SynchronizeErrer.ComPortNotOpen:
                    statusLabel.Text = "Com Port don't Open";
                    break;
                case KRRClass.SynchronizeErrer.ReceiveFalse:
                    statusLabel.Text = "KRR no receive";
                    comClose();
                    MessageBox.Show(this, "KRR not found!!", "ERRER", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case KRRClass.SynchronizeErrer.IDFalse:
                    statusLabel.Text = "KRR receive false";
                    comClose();
                    MessageBox.Show(this, "KRR receive false!!", "ERRER", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                default:
                    statusLabel.Text = "????";
                    try
                    {
                        comClose();
                    }

                    catch
                    {

                    }
                    break;
            }
        }

        /*ＫＲＲ通信スレッドから各データの一括取得*/
        private void krrBackGraundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread for each progress report and copies krr's latest buttons and
            // analog values into the controls. krr.analogData must hold at least as many entries
            // as there are meters, which is 4.
            buttonimage.setButtonData(krr.buttonAllData);

            for (int i = 0; i < adMeter.Length; i++)
            {
                adMeter[i].dataValue = krr.analogData[i];
            }
            // Builds a hex dump of the received bytes; for example, bytes 0x01 and 0xA0 give
            // "ReceiveData:01 A0 ".
            string rd = "ReceiveData:";
            for(int i = 0; i < krr.controllerlReceiveCom.Length; i++)
            {
                rd += krr.controllerlReceiveCom[i].ToString("X2") + " ";
            }
            statusLabel.Text = rd;
            

        
        }



        private void brReadButton_Click(object sender, EventArgs e)
        {
            if (brReadFunc() == false)
            {
                comClose();
            }
        }

        /*KRR6Manegerのボーレート*/
        private bool brReadFunc()
        {

            // Records whether polling was running, so that after a successful probe it is resumed
            // only in that case.
            bool backgraundContinueFlag = false;//スレッドが動作しているかの確認フラグ

            if (krr.krrBackGraundWorker == null)
            {
                backgraundContinueFlag = false;
            }
            else
            {
                backgraundContinueFlag = krr.krrBackGraundWorker.IsBusy;
            }


            // Stops polling before the probe, so the port is re-initialised and queried only while
            // the worker is idle.
            KRRBackGraundCancel();

            //115.2kbpsでの動作を確認
            SynchronizeErrer er = brReadFunc(115200);

            // The radio buttons are set through setBrRadioButton, so showing the detected rate
            // does not trigger a write of that rate back to the device.
            if (er == SynchronizeErrer.TRUE)
            {
                bandrateLabel.Text = "115200bps";
                statusLabel.Text = "Read Bandrate 115200bps ";
                setBrRadioButton(br1_25MRadioButton, false);
                setBrRadioButton(br115kRadioButton, true);

                if (backgraundContinueFlag == true)
                {
                    KRRBackGraundWorker_Start();
                }
                return true;
            }

            // Falls back to 1.25 Mbps only when 115200 gave any result other than TRUE.
            er = brReadFunc(1250000);

            if (er == SynchronizeErrer.TRUE)
            {
                bandrateLabel.Text = "1.25Mbps";
                statusLabel.Text = "Read Bandrate 1.25Mbps ";
                setBrRadioButton(br115kRadioButton, false);
                setBrRadioButton(br1_25MRadioButton, true);

                if (backgraundContinueFlag == true)
                {
                    KRRBackGraundWorker_Start();
                }
                return true;
            }

            // Neither rate answered. The status shows the error from the 1.25 Mbps attempt, and
            // both radio buttons are cleared. The method returns false, and callers then close the
            // port.
            setStausLabel(er);
            bandrateLabel.Text = "*******";
            setBrRadioButton(br115kRadioButton, false);
            setBrRadioButton(br1_25MRadioButton, false);
            return false;
        }

        /// <summary>
        /// Re-initialises the port at the candidate rate, then returns ReadParameter's result for
        /// that rate unchanged.
        /// </summary>
        private SynchronizeErrer brReadFunc(int bandrate)
        {
            krr.initKrrPort(bandrate);
            return krr.ReadParameter(bandrate);
        }

        /// <summary>
        /// Only ComPortNull, ComPortNotOpen and ReceiveFalse have their own text. TRUE, IDFalse and
        /// any other value show "????".
        /// </summary>
        private void setStausLabel(SynchronizeErrer er)
        {
            switch (er)
            {
                case SynchronizeErrer.ComPortNull:
                    statusLabel.Text = "No Com Port";
                    break;
                case SynchronizeErrer.ComPortNotOpen:
                    statusLabel.Text = "Com Port don't Open ";
                    break;
                case SynchronizeErrer.ReceiveFalse:
                    statusLabel.Text = "KRR no receive";
                    break;
                default:
                    statusLabel.Text = "????";
                    break;
            }
        }


        /// <summary>
        /// Raised when the user checks a rate, and also when this method itself clears the buttons.
        /// The new rate is written to the device and then read back at that rate to confirm it.
        /// Polling is resumed only if it had been running.
        /// </summary>
        private void brRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            bool backgraundContinueFlag = false;


            if (krr.krrBackGraundWorker == null)
            {
                backgraundContinueFlag = false;
            }
            else
            {
                backgraundContinueFlag = krr.krrBackGraundWorker.IsBusy;
            }


            // Polling stays stopped on every path that follows unless the read-back succeeds.
            KRRBackGraundCancel();


            int bandrate = 0;
            if (br115kRadioButton.Checked == true)
            {
                bandrate = 115200;

            }
            else if (br1_25MRadioButton.Checked == true)
            {
                bandrate = 1250000;
            }
            else
            {
                // Reached when neither button is checked, for example when a failure path below
                // clears both. The method returns without writing and without restarting the
                // worker.
                return;
            }

            // setParameter is called at the port's current rate. If it fails, both buttons are
            // cleared, which raises this handler again and ends at the early return above, and
            // then the port is closed.
            SynchronizeErrer er = krr.setParameter(bandrate);
            if (er != SynchronizeErrer.TRUE)
            {
                setStausLabel(er);
                bandrateLabel.Text = "********";
                br1_25MRadioButton.Checked = false;
                br115kRadioButton.Checked = false;
                comClose();
                return;
            }
            // After the write, the port is switched to the new rate so that ReadParameter can
            // confirm the device now answers at it.
            krr.initKrrPort(bandrate);
            er = krr.ReadParameter(bandrate);

            if (er == SynchronizeErrer.TRUE)
            {

                if (bandrate == 115200)
                {
                    bandrateLabel.Text = "115200bps";
                    statusLabel.Text = "Write Bandrate 115200bps ";
                    if (backgraundContinueFlag == true)
                    {
                        KRRBackGraundWorker_Start();
                    }
                    return;

                }
                if (bandrate == 1250000)
                {
                    bandrateLabel.Text = "1.25Mbps";
                    statusLabel.Text = "Write  Bandrate 1.25Mbps ";
                    if (backgraundContinueFlag == true)
                    {
                        KRRBackGraundWorker_Start();
                    }
                    return;
                }
            }
            // The read-back at the new rate failed, so the display and port are reset in the same
            // way as a failed write.
            setStausLabel(er);
            bandrateLabel.Text = "********";
            br1_25MRadioButton.Checked = false;
            br115kRadioButton.Checked = false;
            comClose();

        }
        /*Radiobuttonのイベント登録を変更しないようにする*/
        private void setBrRadioButton(RadioButton rb, bool flag)
        {
            // Detaches the handler while Checked is set in code, so the change does not write a
            // baud rate to the device. The handler is attached again afterwards.
            rb.CheckedChanged -= new EventHandler(brRadioButton_CheckedChanged);
            rb.Checked = flag;
            rb.CheckedChanged += new EventHandler(brRadioButton_CheckedChanged);

        }






    }



}
