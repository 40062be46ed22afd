/*
 * Drives a serial-port controller by sending fixed request bytes and reading fixed-length replies,
 * then decodes the reply into a 16-bit button word and four analog values. The boolean button
 * properties read and write one bit or a pair of bits of that word, and the pa properties index a
 * four-element array. Every exchange goes through Synchronize, which clears the port buffers,
 * writes the request and reads exactly as many bytes as the reply buffer holds, reporting read
 * failures as a SynchronizeErrer status. ReadParameter and setParameter use the same path to check
 * or store a baud-rate setting. A BackgroundWorker can poll getKrcData about every 25 ms,
 * reporting each status and zeroing the data when it stops.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.ComponentModel;

namespace KRR5Class
{
    /// <summary>
    /// KRR5をコントロールするCLASS　return bool
    /// 使用ポート115,200 bps パリティ: Even
    /// データ8ビット ストップビット1ビット
    /// </summary>
    public class KRRClass
    {
        /// <summary>
        /// The port used by every exchange. Synchronize returns ComPortNull while it is null, but
        /// initKrrPort uses it without a check.
        /// </summary>
        public SerialPort krrPort;

        #region ボタンデータ
        /// <summary>　ボタンデーター</summary>
        public UInt16 buttonAllData { get; set; }
        /// <summary>
        /// ボタン情報　uボタンを押した　
        /// </summary>
        /// <returns>uボタンを押した　</returns>
        bool retuenButtonData(UInt16 mask)
        {
            // Returns true only when every bit of the mask is set, so a two-bit mask such as
            // 0x0005 needs both buttons held; a partial match gives false.
            if ((buttonAllData & mask) == mask)
                return true;
            else
                return false;
        }
        /// <summary>
        /// True ORs in all mask bits and false clears all of them, so clearing a combined mask
        /// releases both buttons. ~mask widens to int, hence the cast back to UInt16.
        /// </summary>
        void setButtonData(bool data, UInt16 mask)
        {
            if (data)
            {
                buttonAllData |= mask;
            }
            else
            {
                buttonAllData = (UInt16)(buttonAllData & ~mask);
            }
        }
        #region 単発ボタン関連
        // /C+/D+/L+/R+/S1+/S2+/S3+/S4+/S+/T+/U+
        const UInt16 uButtonMask = (UInt16)0x0001;
        const UInt16 dButtonMask = (UInt16)0x0002;
        const UInt16 rButtonMask = (UInt16)0x0004;
        const UInt16 lButtonMask = (UInt16)0x0008;
        const UInt16 tButtonMask = (UInt16)0x0010;
        const UInt16 bButtonMask = (UInt16)0x0020;
        const UInt16 cButtonMask = (UInt16)0x0040;
        const UInt16 sButtonMask = (UInt16)0x0100;
        const UInt16 s1ButtonMask = (UInt16)0x0200;
        const UInt16 s2ButtonMask = (UInt16)0x0400;
        const UInt16 s3ButtonMask = (UInt16)0x0800;
        const UInt16 s4ButtonMask = (UInt16)0x1000;

        /// <summary>
        /// Combined masks are ORs of the single masks, e.g. 0x0005 = u 0x0001 | r 0x0004 and 0x0110
        /// = s 0x0100 | t 0x0010.
        /// </summary>
        const UInt16 urButtonMask = (UInt16)0x0005;
        const UInt16 ulButtonMask = (UInt16)0x0009;
        const UInt16 drButtonMask = (UInt16)0x0006;
        const UInt16 dlButtonMask = (UInt16)0x000A;
        const UInt16 tcButtonMask = (UInt16)0x0050;
        const UInt16 tsButtonMask = (UInt16)0x0110;
        const UInt16 bcButtonMask = (UInt16)0x0060;
        const UInt16 bsButtonMask = (UInt16)0x0120;
        #endregion

        /// <summary>
        /// ボタン情報　
        /// </summary>
        /// <returns>ボタン情報　</returns>
        #region ボタンプロパティ
        public bool uButton
        {
            get
            {
                return retuenButtonData(uButtonMask);
            }
            set
            {
                setButtonData(value, uButtonMask);
            }
        }
        public bool dButton
        {
            get
            {
                return retuenButtonData(dButtonMask);
            }
            set
            {
                setButtonData(value, dButtonMask);
            }
        }
        public bool rButton
        {
            get
            {
                return retuenButtonData(rButtonMask);
            }
            set
            {
                setButtonData(value, rButtonMask);
            }
        }
        public bool lButton
        {
            get
            {
                return retuenButtonData(lButtonMask);
            }
            set
            {
                setButtonData(value, lButtonMask);
            }
        }
        public bool tButton
        {
            get
            {
                return retuenButtonData(tButtonMask);
            }
            set
            {
                setButtonData(value, tButtonMask);
            }
        }
        public bool bButton
        {
            get
            {
                return retuenButtonData(bButtonMask);
            }
            set
            {
                setButtonData(value, bButtonMask);
            }
        }
        public bool cButton
        {
            get
            {
                return retuenButtonData(cButtonMask);
            }
            set
            {
                setButtonData(value, cButtonMask);
            }
        }
        public bool sButton
        {
            get
            {
                return retuenButtonData(sButtonMask);
            }
            set
            {
                setButtonData(value, sButtonMask);
            }
        }
        public bool s1Button
        {
            get
            {
                return retuenButtonData(s1ButtonMask);
            }
            set
            {
                setButtonData(value, s1ButtonMask);
            }
        }
        public bool s2Button
        {
            get
            {
                return retuenButtonData(s2ButtonMask);
            }
            set
            {
                setButtonData(value, s2ButtonMask);
            }
        }
        public bool s3Button
        {
            get
            {
                return retuenButtonData(s3ButtonMask);
            }
            set
            {
                setButtonData(value, s3ButtonMask);
            }
        }
        public bool s4Button
        {
            get
            {
                return retuenButtonData(s4ButtonMask);
            }
            set
            {
                setButtonData(value, s4ButtonMask);
            }
        }

        /// <summary>
        /// Like the other combined properties, this reads true only with both bits set, and writing
        /// false also turns uButton and rButton false.
        /// </summary>
        public bool urButton
        {
            get
            {
                return retuenButtonData(urButtonMask);
            }
            set
            {
                setButtonData(value, urButtonMask);
            }
        }
        public bool ulButton
        {
            get
            {
                return retuenButtonData(ulButtonMask);
            }
            set
            {
                setButtonData(value, ulButtonMask);
            }
        }
        public bool drButton
        {
            get
            {
                return retuenButtonData(drButtonMask);
            }
            set
            {
                setButtonData(value, drButtonMask);
            }
        }
        public bool dlButton
        {
            get
            {
                return retuenButtonData(dlButtonMask);
            }
            set
            {
                setButtonData(value, dlButtonMask);
            }
        }
        public bool tcButton
        {
            get
            {
                return retuenButtonData(tcButtonMask);
            }
            set
            {
                setButtonData(value, tcButtonMask);
            }
        }
        public bool tsButton
        {
            get
            {
                return retuenButtonData(tsButtonMask);
            }
            set
            {
                setButtonData(value, tsButtonMask);
            }
        }
        public bool bcButton
        {
            get
            {
                return retuenButtonData(bcButtonMask);
            }
            set
            {
                setButtonData(value, bcButtonMask);
            }
        }
        public bool bsButton
        {
            get
            {
                return retuenButtonData(bsButtonMask);
            }
            set
            {
                setButtonData(value, bsButtonMask);
            }
        }
        #endregion

        #endregion

        #region アナログデータ
        private int[] _analogData = new int[4];
        /// <summary>
        /// The setter replaces the whole array; pa1Data to pa4Data index the current array at 0 to
        /// 3, so an array shorter than four makes them throw IndexOutOfRangeException.
        /// </summary>
        public int[] analogData
        {
            get
            {
                return _analogData;
            }
            set
            {
                _analogData = value;
            }
        }

        public int pa1Data
        {
            get
            {
                return analogData[0];
            }
            set
            {
                analogData[0]= value;
            }
        }
        public int pa2Data
        {
            get
            {
                return analogData[1];
            }
            set
            {
                analogData[1] = value;
            }
        }
        public int pa3Data
        {
            get
            {
                return analogData[2];
            }
            set
            {
                analogData[2] = value;
            }
        }
        public int pa4Data
        {
            get
            {
                return analogData[3];
            }
            set
            {
                analogData[3] = value;
            }
        }
        #endregion

        //Robot ID
        public const int krrID = 31;
        //仮のId
        byte[] id31 = { 0x01, 0x0f };
        const byte cmdID = 31;
        const byte comReceiveParameter = 0xa0;
        const byte comWriteParameter = 0xc0;
        const byte rcomReceiveParameter = 0x20;
        const byte rcomWriteParameter = 0x40;
        const Byte subComDatamap = 0x7f;
        const Byte subComRomData = 0x00;
        const byte receiveDataCount = 7;
        const byte receiveDataSAddr = 0;

        enum BandRate
        {
            BR115200,
            BR1_25M,
            NULL
        }
        //command
        byte[] br115200 = { 0x00, 0x0A };  //10
        byte[] br1_25M = { 0x00, 0x00 };
        /// <summary>
        /// Indexed by setBRCmd: 0 for 115200, 1 for 1250000, 2 for any other rate.
        /// </summary>
        byte[][] bandRateArray;
        
        private byte[] _controllerSendCom;

        public byte[] controllerSendCom
        {
            get
            {
                return _controllerSendCom;
            }
            private set
            {
                _controllerSendCom = value;
            }
        }

        private byte[] _controllerReceiveCom = new byte[100];

        /// <summary>
        /// getKrcData assigns a new 22-byte array before each exchange and copies the reply in only
        /// after the c[4] check passes, so after a failed poll this reads as all zeros.
        /// </summary>
        public byte[] controllerlReceiveCom
        {
            get
            {
                return _controllerReceiveCom;
            }
            private set
            {
                _controllerReceiveCom = value;
            }
        }

        public KRRClass()
        {
            // Entry order must match the indices in setBRCmd; the third pair is the fallback for
            // unrecognised rates.
            bandRateArray = new byte[][]{ br115200,br1_25M,new byte[]{0x0f,0x0f}};
           
        }

        /// <summary>
        /// Chains to the parameterless constructor so bandRateArray is built before any call.
        /// </summary>
        public KRRClass(SerialPort sp) : this()
        {
            krrPort = sp;
        }

        public void initKrrPort(int bandrate)
        {
            krrPort.BaudRate = bandrate;
            initKrrPort();
        }
        /// <summary>
        /// 通信パラメータセット
        /// </summary>
        public void initKrrPort()
        {
            // With a 100 ms read timeout, a silent device makes the first ReadByte in Synchronize
            // fail within about 100 ms instead of blocking. Data bits and stop bits are not set
            // here and keep the port's current values.
            krrPort.WriteTimeout = 200;
            krrPort.ReadTimeout = 100;
            krrPort.Parity = Parity.Even;
        }
        /// <summary>
        /// getKrcState
        /// </summary>
        public SynchronizeErrer getKrcData()
        {
            // The request is the 4-byte header s, and the reply must be exactly 22 bytes because
            // Synchronize reads until c is full.
            int cm = 22;
            int hd = 4;
            byte[] s = new byte[hd];
            byte[] c = new byte[cm];
            s[0] = 0xbf;
            s[1] = 0x7f;
            s[2] = 0x00;
            s[3] = 0x07;
            controllerSendCom = s;
            var ret = SynchronizeErrer.TRUE;
            controllerlReceiveCom = new byte[22];
            // On any transport failure, the button word and analog values are zeroed so stale
            // presses are not reported, and the status is passed back unchanged.
            if ((ret = Synchronize(s, ref c)) != SynchronizeErrer.TRUE)
            {
                buttonAllData = 0x0000;
                pa1Data = 0;
                pa2Data = 0;
                pa3Data = 0;
                pa4Data = 0;
                return ret;
            }
            // hd - 1 + 1 is 4, so the fifth reply byte must be 0x3f. On a mismatch, the previous
            // button and analog values are kept and the receive buffer stays zeroed.
            if (c[hd - 1 + 1 ] != 0x3f)
            {
                return SynchronizeErrer.IDFalse;
            }
            // b0 comes from c[8..9] and b1 from c[10..11]. Example: b0 = 0x01 and b1 = 0x10 give
            // 0x0110, which makes sButton, tButton and tsButton true.
            var b0 = ics3_5Byte2int(c, 8 );
            var b1 = ics3_5Byte2int(c, 10 );
            buttonAllData = (UInt16)((b0 << 8) + b1);
            // The analog values come from c[12..19] in pairs, and each one decodes to 0 to 255.
            pa1Data = ics3_5Byte2int(c, 12 );
            pa2Data = ics3_5Byte2int(c, 14 );
            pa3Data = ics3_5Byte2int(c, 16 );
            pa4Data = ics3_5Byte2int(c, 18 );
            c.CopyTo(controllerlReceiveCom, 0);//受信データ

            return ret;
        }

        public enum SynchronizeErrer
        {
            TRUE,
            ComPortNull,
            ComPortNotOpen,
            ReceiveFalse,
            IDFalse
        }
        /// <summary>
        /// 送信し、受信する、シンクロナス方式。
        /// それ以外の場合はエラーを返す。
        /// </summary>
        /// <param name="tx">tx送信用</param>
        /// <param name="rx">rx受信用</param>
        /// <returns></returns>
        private SynchronizeErrer Synchronize(byte[] tx, ref byte[] rx)
        {
            // The null and open checks come before any I/O, so these two statuses leave rx
            // untouched.
            if (krrPort == null)
            {
                return (SynchronizeErrer.ComPortNull);
            }
            if (!krrPort.IsOpen)
            {
                return SynchronizeErrer.ComPortNotOpen;
            }
            // Clearing both buffers first keeps leftover bytes from an earlier or aborted exchange
            // from being read as this reply.
            krrPort.DiscardInBuffer();
            krrPort.DiscardOutBuffer();

            // Write is outside the try, so a write timeout (200 ms) or other exception from it
            // reaches the caller instead of becoming a status.
            krrPort.Write(tx, 0, tx.Length);

            // A timeout or error on any byte returns ReceiveFalse and leaves rx only partly
            // filled.
            for (int i = 0; i < rx.Length; i++)
            {
                try
                {
                    rx[i] = (byte)krrPort.ReadByte();
                }
                catch
                {
                    return SynchronizeErrer.ReceiveFalse;
                }
            }
            return SynchronizeErrer.TRUE;
        }

        /// <summary>
        /// 　KRCボーレート確認、
        /// 一致しないとReceiveFalse　
        /// 　　＊115200 or 1250000 bps か15,15
        /// </summary>
        /// <returns>確認結果</returns>
        public SynchronizeErrer ReadParameter(int bandrate)
        {
            var ret = SynchronizeErrer.TRUE;
            byte[] tx = { 0xbf, 0x00 };  //緑白
            byte[] rx = new byte[8];
            // Unknown rates map to the fallback pair, so the check then passes only if the device
            // reports that pair.
            byte[] bandRate = setBRCmd(bandrate);
            ret = Synchronize(tx, ref rx);
            if (ret == SynchronizeErrer.TRUE)
            {
                // rx[0] and rx[1] are not checked. rx[2..7] must be 0x3f, 0x00, the two rate bytes
                // and the two id31 bytes; for 115200, rx[4..5] must be 0x00, 0x0A.
                bool equ0 = 0x3f == rx[2];
                bool equ1 = rx[3] == 0x00;
                bool equ2 = bandRate[0] == rx[4];
                bool equ3 = bandRate[1] == rx[5];
                bool equ4 = id31[0] == rx[6];
                bool equ5 =  id31[1] == rx[7];
                if (!(equ0 && equ1 && equ2 && equ3 && equ4 && equ5))
                {
                    ret= SynchronizeErrer.ReceiveFalse;
                }
            }
            
            return ret;
        }

        /// <summary>
        /// binrateに対応する設定バイトを返す。
        /// </summary>
        /// <param name="bandrate"></param>
        /// <returns></returns>
        private byte[] setBRCmd(int bandrate)
        {
            // Returns the table's own array, not a copy, so a caller that modifies it changes the
            // table.
            switch (bandrate)
            {
                case 115200:
                return bandRateArray[0];
                case 1250000:
                return bandRateArray[1];
                default:
                return bandRateArray[2];
            }
        }

        /// <summary>
        /// 通信用のパラメーターを
        /// KRCに保存する
        /// </summary>
        /// <param name="bandrate"></param>
        /// <returns></returns>
        public SynchronizeErrer setParameter(int bandrate)
        {
            var ret = SynchronizeErrer.TRUE;
            //0xdf　書き込み
            byte[] tx = { 0xdf, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] rx = new byte[8];

            // The rate bytes and the id31 bytes fill tx[2..5], and tx[1] stays 0x00. The 8-byte
            // reply must end in 0x5f, 0x00.
            byte[] bandR = setBRCmd(bandrate);
            tx[2] = bandR[0];
            tx[3] = bandR[1];
            tx[4] = id31[0];
            tx[5] = id31[1];

            ret = Synchronize(tx, ref rx);
            if (ret == SynchronizeErrer.TRUE)
            {
                bool equ0 = 0x5f == rx[6];
                bool equ1 = rx[7] == 0x00;
                if (!(equ0 && equ1))
                {
                    ret = SynchronizeErrer.ReceiveFalse;
                }
            }
            
            // The 500 ms pause runs on success and on failure, so every call takes at least that
            // long.
            Thread.Sleep(500);
            return ret;
        }

        /// <summary>
        /// ２バイトのiCS3.5データをint型のデータに返す
        /// </summary>
        /// <param name="dataArray">iCS3.5データ</param>
        /// <param name="offset">開始offset</param>
        /// <returns></returns>
        private int ics3_5Byte2int(byte[] dataArray, int offset)
        {
            // Only the low four bits of each byte are kept: 0x03 and 0x0A give (3 << 4) + 10 =
            // 0x3A = 58. That value is the first of four bytes with the rest zero, so on a
            // little-endian machine ToInt32 returns 0 to 255.
            byte[] data = new byte[4];
            byte mask = (byte)0x0f;
            data[0] = (byte)(((dataArray[offset] & mask) << 4) + (dataArray[offset + 1] & mask));
            return BitConverter.ToInt32(data, 0);
        }

        #region バックグラウンド通信
        public BackgroundWorker krrBackGraundWorker;
        /// <summary>
        /// バックグラウンドワーカーを初期化します。
        /// </summary>
        public void initKrrBackGraundWorker()
        {
            // Handlers are attached only when the worker is first created, so repeated calls do
            // not subscribe them twice.
            if (krrBackGraundWorker == null)
            {
                krrBackGraundWorker = new BackgroundWorker();
                krrBackGraundWorker.DoWork += new DoWorkEventHandler(krrBackGraundWorker_DoWork);
                krrBackGraundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(krrBackGraundWorker_RunWorkerCompleted);
            }
            // CancelAsync only requests a stop; this method does not wait for the loop to end. The
            // class never calls RunWorkerAsync itself.
            if (krrBackGraundWorker.IsBusy)
            {
                krrBackGraundWorker.CancelAsync();
            }
            krrBackGraundWorker.WorkerSupportsCancellation = (true);
            krrBackGraundWorker.WorkerReportsProgress = (true);
        }

        void krrBackGraundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork ends for any reason, including cancellation and the error limit,
            // so the button and analog values read as released and zero once polling stops.
            buttonAllData = 0x0000;
            pa1Data = 0;
            pa2Data = 0;
            pa3Data = 0;
            pa4Data = 0;
        }

        SynchronizeErrer _sendDataInfo;
        /// <summary>
        /// Holds the status of the latest poll. It is written on the worker thread and is also sent
        /// as UserState with each progress report.
        /// </summary>
        public SynchronizeErrer sendDataInfo
        {
            get
            {
                return _sendDataInfo;
            }
            private set
            {
                _sendDataInfo = value;
            }
        }
        void krrBackGraundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Counts consecutive ReceiveFalse results, and any successful poll resets it.
            int errCount = 0;

            while (true)
            {
                // Cancellation is checked before and after the 25 ms sleep and again after the
                // poll, so a stop request does not wait for a further exchange.
                if (krrBackGraundWorker.CancellationPending)
                {
                    e.Cancel = (true);
                    krrBackGraundWorker.DoWork -= null;
                    return;
                }
                Thread.Sleep(25);
                if (krrBackGraundWorker.CancellationPending)
                {
                    e.Cancel = (true);
                    krrBackGraundWorker.DoWork -= null;
                    return;
                }

                // getKrcData runs on the worker thread and writes buttonAllData and the analog
                // array without locking, while other threads may read them.
                var ret = sendDataInfo = getKrcData();
                switch (ret)
                {
                    case SynchronizeErrer.TRUE:
                        errCount = 0;
                        break;
                    case SynchronizeErrer.ReceiveFalse:
                        // Because of the pre-increment, the 11th consecutive ReceiveFalse ends the
                        // loop; up to ten in a row are tolerated and still reported.
                        if (++errCount > 10)
                        {
                            e.Cancel = true;
                            errCount = 0;
                            return;
                        }
                        break;
                    // IDFalse, ComPortNull and ComPortNotOpen end polling at once, with no retry.
                    default:
                        e.Cancel = true;
                        return;
                }
                if (krrBackGraundWorker.CancellationPending)
                {
                    e.Cancel = (true);
                    return;
                }
                // The progress percentage is always 0, and the status is carried in UserState.
                krrBackGraundWorker.ReportProgress(0, sendDataInfo);

            }
        }
        #endregion
    }
}
