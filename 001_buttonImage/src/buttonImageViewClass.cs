/*
 * Draws a controller-style panel as a picture box: a base image, per-button overlay images shown
 * when a button is selected or under the pointer, and an LED image when the lamp flag is set.
 * initButtonImage loads each button's mask, hover and select images from the project resources
 * into buttonImages in the same order as the ButtonData enum, so an enum value doubles as a list
 * index. The mouse handlers hit-test the pointer against each mask bitmap's alpha and update
 * passageFlag or selectFlag according to mouseEnable. They then call Invalidate so the Paint
 * handler redraws the overlays. Button state can also be read and written as a 16-bit word, where
 * each button owns one or more bits and combined buttons own the union of their parts' bits.
 */
using System;
using System.Collections.Generic;
using System. Text;
using System. Windows. Forms;
using System.Security.Policy;
using System.Drawing;
using System.Reflection;

//各ボタンのセレクト用画像と通過状態用画像を画像リソースから取得して、oneButtonImageClassに格納する作成する
//通過状態か、セレクト状態かでマスク用画像を使って動的に画像をコントロールの上にDrawImageで貼り付ける

namespace buttonImage
{
    /// <summary>
    /// Holds button state in buttonImages and renders it in its own Paint handler on top of the
    /// base picture kept in Image; callers subscribe to ButtonClick to learn which button the user
    /// toggled.
    /// </summary>
    public  class buttonImageViewClass : PictureBox
    {
        /// <summary>
        /// Filled once by initButtonImage; a button's position here must equal its ButtonData
        /// value, because setButtonData, powerButtonFlag and the mouse handlers index the list with
        /// (int)ButtonData.
        /// </summary>
        private List<oneButtonImageClass> buttonImages;//各ボタンの画像を表示するためのクラスリスト
        private const int buttonNum = 23;//ボタン個数
        private oneButtonImageClass l1Button = new oneButtonImageClass(); //左上1
        private oneButtonImageClass l2Button = new oneButtonImageClass(); //左上2
        private oneButtonImageClass l3Button = new oneButtonImageClass(); //左上3
        private oneButtonImageClass l4Button = new oneButtonImageClass(); //左上4
        private oneButtonImageClass l5Button = new oneButtonImageClass(); //左上5
        private oneButtonImageClass l6Button = new oneButtonImageClass(); //左上6
        private oneButtonImageClass l7Button = new oneButtonImageClass(); //左上7
        private oneButtonImageClass l8Button = new oneButtonImageClass(); //左上8
        private oneButtonImageClass r1Button = new oneButtonImageClass();  //右上1
        private oneButtonImageClass r2Button = new oneButtonImageClass();  //右上2
        private oneButtonImageClass r3Button = new oneButtonImageClass();  //右上3
        private oneButtonImageClass r4Button = new oneButtonImageClass();  //右上4
        private oneButtonImageClass r5Button = new oneButtonImageClass();  //右上5
        private oneButtonImageClass r6Button = new oneButtonImageClass(); //右上6
        private oneButtonImageClass r7Button = new oneButtonImageClass();  //右上7
        private oneButtonImageClass r8Button = new oneButtonImageClass();  //右上8
        private oneButtonImageClass s1Button = new oneButtonImageClass();  //S1
        private oneButtonImageClass s2Button = new oneButtonImageClass();  //S2
        private oneButtonImageClass s3Button = new oneButtonImageClass();  //S3
        private oneButtonImageClass s4Button = new oneButtonImageClass();  //S4
        /// <summary>
        /// initButtonImage replaces sp1Button, sp2Button and powerButton with the same objects it
        /// adds to buttonImages, so the NormalOnly branches can exclude these three by reference
        /// comparison.
        /// </summary>
        private oneButtonImageClass sp1Button = new oneButtonImageClass();//SP1ボタン
        private oneButtonImageClass sp2Button = new oneButtonImageClass();//SP2ボタン
        private oneButtonImageClass powerButton = new oneButtonImageClass();//電源ボタン

        /// <summary>
        /// Order matters: values 0 to 22 are the indices of the matching entries in buttonImages.
        /// Values 0 to 19 take part in the 16-bit word; SP1Button, SP2Button and PowerButton (20 to
        /// 22) have mask 0xffff and are skipped by the loops that stop at 20.
        /// </summary>
        public enum ButtonData {UpButton,//0
                                RightButton,//1
                                DownButton,
                                LeftButton,
                                UpLeftButton,//4
                                UpRightButton,
                                DownRightButton,
                                DownLeftButton,//7
                                TriangleButton,
                                CircleButton,//9
                                BatuButton,
                                SquareButton,
                                TriangleSquareButton,//12
                                TriangleCircleButton,//13
                                BatuCircleButton,//14
                                BatuSquareButton,//15
                                S1Button,//16
                                S2Button,
                                S3Button,
                                S4Button,
                                SP1Button,//20
                                SP2Button,
                                PowerButton
        }

        /// <summary>
        /// Chooses which buttons react to the mouse. NONE detaches the handlers, PowerOnly
        /// hit-tests only the power button, NormalOnly tests all but SP1, SP2 and power with
        /// combined-bit logic, and ALL toggles every button independently. SPOnly reaches the
        /// default branch of both handlers, so it changes no flags.
        /// </summary>
        public enum MouseEnableFlag {NONE,
                                    PowerOnly,
                                    SPOnly,
                                    NormalOnly,
                                    ALL
        }

        public buttonImageViewClass()
        {
            //いろいろな属性を変えるイベントリスナ
            BackgroundImageChanged += new EventHandler(buttonImageViewClass_BackgroundImageChanged);
            // At this point _mouseEnable still holds its default, NONE, so the handlers are
            // attached when mouseEnable is later assigned a value other than NONE.
            if (mouseEnable != MouseEnableFlag.NONE){
                MouseMove += new MouseEventHandler(buttonImageViewClass_MouseMove);
                MouseClick += new MouseEventHandler(buttonImageViewClass_MouseClick);
            }
            BackColor = System.Drawing.Color.Transparent;
            Paint += new PaintEventHandler(buttonImageViewClass_Paint);
            //POWERランプ初期化
            powerLampSize = 15;
            powerLampColor = Color.FromArgb(0x64,0x82,0xff);
            powerLampPoint = new System.Drawing.Point(200,160);
            //リソースイメージ
            initButtonImage();
            DoubleBuffered = true;
        }


        private void initButtonImage()
        {
            //共通属性
            buttonImages = new List<oneButtonImageClass>();
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            System.Resources.ResourceManager res = Properties.Resources.ResourceManager;
            // PictureBox paints this base picture itself; the Paint handler then draws the button
            // overlays over it.
            Image = ( Image) res.GetObject("_400x300_KRC5_Base");
            //左上1
            oneButtonImageClass l1 = new oneButtonImageClass();
            l1.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_L1");
            l1.passageImage = (Image)res.GetObject("_400x300_KRC5_L1_G");
            l1.selectImage = (Image)res.GetObject("_400x300_KRC5_L1_O");
            // Direction bits are Up 0x0001, Down 0x0002, Right 0x0004 and Left 0x0008; each
            // diagonal below is the OR of its two directions, e.g. UpLeft 0x0009 = 0x0001 | 0x0008
            // and DownLeft 0x000a = 0x0002 | 0x0008.
            l1.buttonMask = 0x0001;
            l1.buttonNum = (int)ButtonData.UpButton;
            buttonImages.Add(l1);
            //左上2
            oneButtonImageClass l2 = new oneButtonImageClass();
            l2.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_L2");
            l2.passageImage = (Image)res.GetObject("_400x300_KRC5_L2_G");
            l2.selectImage = (Image)res.GetObject("_400x300_KRC5_L2_O");
            l2.buttonMask = 0x0004;
            l2.buttonNum = (int)ButtonData.RightButton;
            buttonImages.Add(l2);
            //左上3
            oneButtonImageClass l3 = new oneButtonImageClass();
            l3.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_L3");
            l3.passageImage = (Image)res.GetObject("_400x300_KRC5_L3_G");
            l3.selectImage = (Image)res.GetObject("_400x300_KRC5_L3_O");
            l3.buttonMask = 0x0002;
            l3.buttonNum = (int)ButtonData.DownButton;
            buttonImages.Add(l3);
            //左上4
            oneButtonImageClass l4 = new oneButtonImageClass();
            l4.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_L4");
            l4.passageImage = (Image)res.GetObject("_400x300_KRC5_L4_G");
            l4.selectImage = (Image)res.GetObject("_400x300_KRC5_L4_O");
            l4.buttonMask = 0x0008;
            l4.buttonNum = (int)ButtonData.LeftButton;
            buttonImages.Add(l4);
            //左上5
            oneButtonImageClass l5 = new oneButtonImageClass();
            l5.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_L5");
            l5.passageImage = (Image)res.GetObject("_400x300_KRC5_L5_G");
            l5.selectImage = (Image)res.GetObject("_400x300_KRC5_L5_O");
            l5.buttonMask = 0x0009;
            l5.buttonNum = (int)ButtonData.UpLeftButton;
            buttonImages.Add(l5);
            //左上6
            oneButtonImageClass l6 = new oneButtonImageClass();
            l6.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_L6");
            l6.passageImage = (Image)res.GetObject("_400x300_KRC5_L6_G");
            l6.selectImage = (Image)res.GetObject("_400x300_KRC5_L6_O");
            l6.buttonMask = 0x0005;
            l6.buttonNum = (int)ButtonData.UpRightButton;
            buttonImages.Add(l6);
            //左上7
            oneButtonImageClass l7 = new oneButtonImageClass();
            l7.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_L7");
            l7.passageImage = (Image)res.GetObject("_400x300_KRC5_L7_G");
            l7.selectImage = (Image)res.GetObject("_400x300_KRC5_L7_O");
            l7.buttonMask = 0x0006;
            l7.buttonNum = (int)ButtonData.DownRightButton;
            buttonImages.Add(l7);
            //左上8
            oneButtonImageClass l8 = new oneButtonImageClass();
            l8.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_L8");
            l8.passageImage = (Image)res.GetObject("_400x300_KRC5_L8_G");
            l8.selectImage = (Image)res.GetObject("_400x300_KRC5_L8_O");
            l8.buttonMask = 0x000a;
            l8.buttonNum = (int)ButtonData.DownLeftButton;
            buttonImages.Add(l8);
            //右上1
            oneButtonImageClass r1 = new oneButtonImageClass();
            r1.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_R1");
            r1.passageImage = (Image)res.GetObject("_400x300_KRC5_R1_G");
            r1.selectImage = (Image)res.GetObject("_400x300_KRC5_R1_O");
            // Face bits are Triangle 0x0010, Batu 0x0020, Circle 0x0040 and Square 0x0100; the
            // two-button entries R5 to R8 are their ORs, e.g. TriangleCircle 0x0050 = 0x0010 |
            // 0x0040 and BatuSquare 0x0120 = 0x0020 | 0x0100.
            r1.buttonMask = 0x0010;
            r1.buttonNum = (int)ButtonData.TriangleButton;
            buttonImages.Add(r1);
            //右上2
            oneButtonImageClass r2 = new oneButtonImageClass();
            r2.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_R2");
            r2.passageImage = (Image)res.GetObject("_400x300_KRC5_R2_G");
            r2.selectImage = (Image)res.GetObject("_400x300_KRC5_R2_O");
            r2.buttonMask = 0x0040;
            r2.buttonNum = (int)ButtonData.CircleButton;
            buttonImages.Add(r2);
            //右上3
            oneButtonImageClass r3 = new oneButtonImageClass();
            r3.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_R3");
            r3.passageImage = (Image)res.GetObject("_400x300_KRC5_R3_G");
            r3.selectImage = (Image)res.GetObject("_400x300_KRC5_R3_O");
            r3.buttonMask = 0x0020;
            r3.buttonNum = (int)ButtonData.BatuButton;
            buttonImages.Add(r3);
            //右上4
            oneButtonImageClass r4 = new oneButtonImageClass();
            r4.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_R4");
            r4.passageImage = (Image)res.GetObject("_400x300_KRC5_R4_G");
            r4.selectImage = (Image)res.GetObject("_400x300_KRC5_R4_O");
            r4.buttonMask = 0x0100;
            r4.buttonNum = (int)ButtonData.SquareButton;
            buttonImages.Add(r4);
            //右上5
            oneButtonImageClass r5 = new oneButtonImageClass();
            r5.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_R5");
            r5.passageImage = (Image)res.GetObject("_400x300_KRC5_R5_G");
            r5.selectImage = (Image)res.GetObject("_400x300_KRC5_R5_O");
            r5.buttonMask = 0x0110;
            r5.buttonNum = (int)ButtonData.TriangleSquareButton;
            buttonImages.Add(r5);
            //右上6
            r6Button = new oneButtonImageClass();
            r6Button.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_R6");
            r6Button.passageImage = (Image)res.GetObject("_400x300_KRC5_R6_G");
            r6Button.selectImage = (Image)res.GetObject("_400x300_KRC5_R6_O");
            r6Button.buttonMask = 0x0050;
            r6Button.buttonNum = (int)ButtonData.TriangleCircleButton;
            buttonImages.Add(r6Button);
            //右上7
            r7Button = new oneButtonImageClass();
            r7Button.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_R7");
            r7Button.passageImage = (Image)res.GetObject("_400x300_KRC5_R7_G");
            r7Button.selectImage = (Image)res.GetObject("_400x300_KRC5_R7_O");
            r7Button.buttonMask = 0x0060;
            r7Button.buttonNum = (int)ButtonData.BatuCircleButton;
            buttonImages.Add(r7Button);
            //右上8
            r8Button = new oneButtonImageClass();
            r8Button.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_R8");
            r8Button.passageImage = (Image)res.GetObject("_400x300_KRC5_R8_G");
            r8Button.selectImage = (Image)res.GetObject("_400x300_KRC5_R8_O");
            r8Button.buttonMask = 0x0120;
            r8Button.buttonNum = (int)ButtonData.BatuSquareButton;
            buttonImages.Add(r8Button);
            //S1
            s1Button = new oneButtonImageClass();
            s1Button.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_S1");
            s1Button.passageImage = (Image)res.GetObject("_400x300_KRC5_S1_G");
            s1Button.selectImage = (Image)res.GetObject("_400x300_KRC5_S1_O");
            // S1 to S4 each own one bit, 0x0200 to 0x1000, that no other entry shares, so they are
            // never switched on as a side effect of another button.
            s1Button.buttonMask = 0x0200;
            s1Button.buttonNum = (int)ButtonData.S1Button;
            buttonImages.Add(s1Button);
            //S2
            s2Button = new oneButtonImageClass();
            s2Button.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_S2");
            s2Button.passageImage = (Image)res.GetObject("_400x300_KRC5_S2_G");
            s2Button.selectImage = (Image)res.GetObject("_400x300_KRC5_S2_O");
            s2Button.buttonMask = 0x0400;
            s2Button.buttonNum = (int)ButtonData.S2Button;
            buttonImages.Add(s2Button);
            //S3
            s3Button = new oneButtonImageClass();
            s3Button.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_S3");
            s3Button.passageImage = (Image)res.GetObject("_400x300_KRC5_S3_G");
            s3Button.selectImage = (Image)res.GetObject("_400x300_KRC5_S3_O");
            s3Button.buttonMask = 0x0800;
            s3Button.buttonNum = (int)ButtonData.S3Button;
            buttonImages.Add(s3Button);
            //S4
            s4Button = new oneButtonImageClass();
            s4Button.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_S4");
            s4Button.passageImage = (Image)res.GetObject("_400x300_KRC5_S4_G");
            s4Button.selectImage = (Image)res.GetObject("_400x300_KRC5_S4_O");
            s4Button.buttonMask = 0x1000;
            s4Button.buttonNum = (int)ButtonData.S4Button;
            buttonImages.Add(s4Button);
            //sp1Button
            sp1Button = new oneButtonImageClass();
            sp1Button.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_SP1");
            sp1Button.passageImage = (Image)res.GetObject("_400x300_KRC5_SP1_G");
            sp1Button.selectImage = (Image)res.GetObject("_400x300_KRC5_SP1_BG");
            // 0xffff covers every bit, so in a subset test this button would match only an
            // all-ones word; the loops that stop at index 20 keep SP1, SP2 and power out of the
            // word entirely.
            sp1Button.buttonMask = 0xffff;
            sp1Button.buttonNum = (int)ButtonData.SP1Button;
            buttonImages.Add(sp1Button);
            //sp2Button
            sp2Button = new oneButtonImageClass();
            sp2Button.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_SP2");
            sp2Button.passageImage = (Image)res.GetObject("_400x300_KRC5_SP2_G");
            sp2Button.selectImage = (Image)res.GetObject("_400x300_KRC5_SP2_BG");
            sp2Button.buttonMask = 0xffff;
            sp2Button.buttonNum = (int)ButtonData.SP2Button;
            buttonImages.Add(sp2Button);
            //powerButton
            powerButton = new oneButtonImageClass();
            powerButton.maskBitmap = (Bitmap)res.GetObject("maskButtonImage_POWER");
            powerButton.passageImage = (Image)res.GetObject("_400x300_KRC5_POWER_G");
            powerButton.selectImage = (Image)res.GetObject("_400x300_KRC5_PWR_B");
            powerButton.buttonMask = 0xffff;
            powerButton.buttonNum = (int)ButtonData.PowerButton;
            buttonImages.Add(powerButton);
        }
        //指定ボタンを操作する
        //設計上、マウスでは指定できないボタン
        public void setButtonData(ButtonData num,bool data)
        {
            // The index equals the enum value because of the add order in initButtonImage. Only
            // this one entry changes, so combined buttons are not recomputed: selecting UpButton
            // here does not select UpLeftButton.
            buttonImages[(int)num].selectFlag = data;
            Invalidate();
        }
        //すべてのボタンのselectをOFF
        public void setButtonAllOff()
        {
            // Clears selection on every entry, including SP1, SP2 and power; hover state in
            // passageFlag is left as it is.
            foreach (oneButtonImageClass blist in buttonImages)
            {
                blist.selectFlag = false;
            }
            Invalidate();
        }

        /// ボタンの状態をuwordの中に表示される順に並んでいる
        public void setButtonData(ushort bData)
        {
            int mask;
            // Covers indices 0 to 19 only, so SP1, SP2 and power keep their state. A button is
            // selected when all of its mask bits are set in bData. For bData 0x0009, Up (0x0001),
            // Left (0x0008) and UpLeft (0x0009) become selected, while UpRight (0x0005) is cleared
            // because bit 0x0004 is off.
            for (int c = 0; c < 20; c++)
            {
                oneButtonImageClass blist = buttonImages[c];
                mask = blist.buttonMask;
                if ((blist.buttonMask & bData) == mask)
                {
                    blist.selectFlag = true;
                }
                else
                {
                    blist.selectFlag = false;
                }
            }
            Invalidate();
        }
        /// 各ボタンのマスキングを取る
        /// 設計上LAMP以外のボタンはすべてpublic void setButtonData(ButtonData num,bool data)
        public ushort getButtonData()
        {
            ushort buttonData=0;
            // ORs the masks of the selected buttons among indices 0 to 19. Because combined
            // buttons share bits, the result cannot tell UpLeft alone from Up plus Left: both give
            // 0x0009.
            for (int c = 0; c < 20; c++)
            {
                oneButtonImageClass blist = buttonImages[c];
                if (blist.selectFlag == true)
                {
                    buttonData |= (ushort)blist.buttonMask;
                }
            }
            return buttonData;
        }
        void buttonImageViewClass_BackgroundImageChanged(object sender, EventArgs e)
        {
            // Resizes the control to the background image whenever one is assigned; a null image
            // leaves the size unchanged.
            if (BackgroundImage != null)
            {
                Size = BackgroundImage.Size;
            }
        }

        //ランプのフラグ
        private bool _powerLampFlag;
        public bool powerLampFlag
        {
            set
            {
                _powerLampFlag = value;
                // Repaint so drawLamp adds or removes the LED image.
                Invalidate();
            }
            get
            {
                return _powerLampFlag;
            }
        }

        //ランプの色
        public Color powerLampColor { get; set; }

        //ランプの大きさ
        public int powerLampSize { get; set; }

        //ランプの位置
        public Point powerLampPoint { get; set; }

        private void drawLamp(Graphics g)
        {
            // Loads the LED image from resources on every paint and disposes it after drawing. It
            // is drawn at the origin at its own size, so where the LED appears is decided by the
            // image's content.
            if (powerLampFlag)
            {
                Image lampImage;
                System.Resources.ResourceManager res = Properties.Resources.ResourceManager;
                lampImage = (Image)res.GetObject("_400x300_KRC5_LED");
                g.DrawImage(lampImage, 0, 0, lampImage.Width, lampImage.Height);
                lampImage.Dispose();
            }
        }

        public bool powerButtonFlag
        {
            set
            {
                // Index 22 through the enum; this only changes whether Paint draws the power
                // button's select overlay and raises no ButtonClick.
                buttonImages[(int)ButtonData.PowerButton].selectFlag = value;
                Invalidate();
            }
            get
            {
                return buttonImages[(int)ButtonData.PowerButton].selectFlag;
            }
        }

        private MouseEnableFlag _mouseEnable;
        public MouseEnableFlag mouseEnable
        {
            set
            {
                _mouseEnable = value;
                // Both branches first remove the handlers. Removing a handler that is not attached
                // does nothing, so the else branch leaves exactly one subscription of each however
                // often a non-NONE value is assigned.
                if (value == MouseEnableFlag.NONE)
                {
                    MouseMove -= buttonImageViewClass_MouseMove;
                    MouseClick -= buttonImageViewClass_MouseClick;
                }
                else
                {
                    MouseMove -= buttonImageViewClass_MouseMove;
                    MouseClick -= buttonImageViewClass_MouseClick;
                    MouseMove += new MouseEventHandler(buttonImageViewClass_MouseMove);
                    MouseClick += new MouseEventHandler(buttonImageViewClass_MouseClick);
                }
            }
            get
            {
                return _mouseEnable;
            }
        }
        //マウス移動イベント(通過した場合に、マスク処理の結果を描画する
        void buttonImageViewClass_MouseMove(object sender, EventArgs e)
        {
            // Takes the cursor position in screen coordinates and converts it to client
            // coordinates. These match the mask bitmaps' pixel coordinates because every image is
            // drawn at the origin.
            Point mousePos = Cursor.Position;
            Point p = PointToClient ( mousePos);
            MouseEnableFlag meFlag = mouseEnable;
            switch(meFlag){
                case MouseEnableFlag.ALL:
                    foreach (oneButtonImageClass blist in buttonImages)
                    {
                        // getMaskBitmapPixel yields Transparent (alpha 0) for points outside the
                        // bitmap or when no mask is loaded, so those count as not hovered.
                        Color cl = blist.getMaskBitmapPixel(p);
                        if (cl.A != 0x0)
                        {
                            blist.passageFlag = true;
                        }
                        else
                        {
                            blist.passageFlag = false;
                        }
                    }
                    break;
                case MouseEnableFlag.PowerOnly:
                    {
                        // Only the power button's hover flag is updated in this mode; every other
                        // button keeps whatever hover state it had.
                        oneButtonImageClass powerlist = buttonImages[(int)ButtonData.PowerButton];
                        Color cl = powerlist.getMaskBitmapPixel(p);
                        if (cl.A != 0x0)
                        {
                            powerlist.passageFlag = true;
                        }
                        else
                        {
                            powerlist.passageFlag = false;
                        }
                        break;
                    }
                case MouseEnableFlag.NormalOnly:
                    {
                        // Collects the mask bits of every normal button under the pointer, then
                        // highlights each normal button whose whole mask lies inside that set.
                        // Over UpLeft's region only, trueflag becomes 0x0009 and Up, Left and
                        // UpLeft all light up. Over Up's region only (0x0001), UpLeft stays dark
                        // because its Left bit is missing.
                        int trueflag = 0;
                        //他の画像よりトップなら、ほかの画像を押していてもトップを優先
                        //他のボタンの優先順位は今のところなし
                        foreach (oneButtonImageClass blist in buttonImages)
                        {
                            if (blist != sp1Button && blist != sp2Button && blist != powerButton)
                            {
                                Color cl = blist.getMaskBitmapPixel(p);
                                if (cl.A != 0x0)
                                {
                                    trueflag |= blist.buttonMask;
                                }
                            }
                        }
                        foreach (oneButtonImageClass blist in buttonImages)
                        {
                            if (blist != sp1Button && blist != sp2Button && blist != powerButton)
                            {
                                if ((trueflag & blist.buttonMask) == blist.buttonMask)
                                {
                                    blist.passageFlag = true;
                                }
                                else
                                {
                                    blist.passageFlag = false;
                                }
                            }
                            else{
                                // SP1, SP2 and power are never highlighted in this mode, so their
                                // hover is cleared.
                                blist.passageFlag = false;
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
            //MouseMoveイベント
            Invalidate();
        }
        //マウスクリックイベント
        void buttonImageViewClass_MouseClick(object sender, MouseEventArgs e)
        {
            Point mousePos = Cursor.Position;
            Point p = PointToClient(mousePos);
            MouseEnableFlag meFlag = mouseEnable;
            switch (meFlag)
            {
                case MouseEnableFlag.ALL:
                    // Toggles every button whose mask is opaque at the point, with no bit
                    // combining, and raises ButtonClick once per toggled button. Where masks
                    // overlap, one click toggles several buttons.
                    foreach (oneButtonImageClass blist in buttonImages)
                    {
                        Color cl = blist.getMaskBitmapPixel(p);
                        if (cl.A != 0x0)
                        {
                            blist.selectFlag = !blist.selectFlag;
                            OnImageButtonClick(blist, (ButtonData)blist.buttonNum);
                        }
                    }
                    break;
                case MouseEnableFlag.PowerOnly:
                    {
                        // Only the power button can be toggled in this mode, and it raises
                        // ButtonClick only when its own mask is hit.
                        oneButtonImageClass powerlist = buttonImages[(int)ButtonData.PowerButton];
                        Color cl = powerlist.getMaskBitmapPixel(p);
                        if (cl.A != 0x0)
                        {
                            powerlist.selectFlag = !powerlist.selectFlag;
                            OnImageButtonClick(powerlist, (ButtonData)powerlist.buttonNum);
                        }
                        break;
                    }
                case MouseEnableFlag.NormalOnly:
                    {
                        // Starts from the current selection word of buttons 0 to 19 and changes
                        // the bits of the first normal button hit. It then rebuilds every normal
                        // button's selectFlag from the word using the same subset test as
                        // setButtonData.
                        ushort trueflag = getButtonData();
                        oneButtonImageClass exbutton = null;
                        foreach (oneButtonImageClass blist in buttonImages)
                        {
                            if (blist != sp1Button && blist != sp2Button && blist != powerButton)
                            {
                                //まず、クリックしているボタンを探す　そのボタンがSELECTED（たとえばS1ON)だったらOFFに持って行き、
                                //ほかのボタンが指定になっているか考慮する
                                //もし、クリックしたボタンがOFF（たとえばS1OFF）だったら、同じように、ONにもって行く
                                Color cl = blist.getMaskBitmapPixel(p);
                                if (cl.A != 0x0)
                                {
                                    if (blist.selectFlag == true)
                                    {
                                        // 0xffff minus the mask equals its 16-bit complement, so
                                        // this clears exactly the button's bits. With Up and Left
                                        // selected (0x0009, so UpLeft is selected too), clicking
                                        // UpLeft gives 0x0009 & 0xfff6 = 0, turning Up, Left and
                                        // UpLeft all off.
                                        trueflag &= (ushort)(0xffff - blist.buttonMask);
                                    }
                                    else
                                    {
                                        // With Left selected (0x0008), clicking Up gives 0x0009,
                                        // and the rebuild loop below then also selects UpLeft.
                                        trueflag |= (ushort)blist.buttonMask;
                                    }
                                    exbutton = blist;
                                    // Stops at the first hit in list order, so where masks overlap
                                    // the earlier entry is the one toggled and reported.
                                    break;
                                }
                            }
                        }
                        foreach (oneButtonImageClass blist in buttonImages)
                        {
                            if (blist != sp1Button && blist != sp2Button && blist != powerButton)
                            {
                                if ((trueflag & blist.buttonMask) == blist.buttonMask)
                                {
                                    blist.selectFlag = true;
                                }
                                else
                                {
                                    blist.selectFlag = false;
                                }
                            }
                        }
                        // ButtonClick is raised once, for the clicked button only, even though the
                        // rebuild may have changed other buttons' selection. No event fires when
                        // the click hit no normal button, though the word is still reapplied.
                        if (exbutton != null)
                        {
                            OnImageButtonClick(exbutton, (ButtonData)exbutton.buttonNum);
                        }
                        break;
                    }
                default:
                    break;
            }
            Invalidate();
        }
        
        void buttonImageViewClass_Paint(object sender, PaintEventArgs e)
        {
            Bitmap gBmp = new Bitmap( Size.Width,Height);
            Graphics g = e.Graphics;
            // List order is drawing order. For each button the select image is drawn first and the
            // hover image over it, later buttons cover earlier ones, and the LED goes on top of
            // everything. Each overlay is drawn at the origin at its own size, so its placement
            // comes from the image's own content.
            foreach (oneButtonImageClass blist in buttonImages)
            {
                if (blist.selectFlag == true)
                {
                    g.DrawImage(blist.selectImage, 0, 0, blist.selectImage.Width, blist.selectImage.Height);
                }
                if (blist.passageFlag == true)
                {
                    g.DrawImage(blist.passageImage, 0, 0, blist.passageImage.Width, blist.passageImage.Height);
                }
            }
            drawLamp(g);
            gBmp.Dispose();
        }

        public delegate void buttonImageClickEventHandler(object sender,ButtonData buttonNum);
        public event buttonImageClickEventHandler ButtonClick;
        /// <summary>
        /// Does nothing when no handler is subscribed. Otherwise it requests a repaint and calls
        /// the handlers with the oneButtonImageClass as sender rather than this control.
        /// </summary>
        protected virtual void OnImageButtonClick(oneButtonImageClass buttonClass,ButtonData buttonNum)
        {
            if (ButtonClick!=null){
                Invalidate();
                ButtonClick.Invoke(buttonClass, buttonNum);
            }
        }

    }
    
    /// <summary>
    /// Holds one button's state: the hit-test mask, the hover and select overlays with Bitmap
    /// copies for per-pixel reads, its bits in the 16-bit word and its ButtonData value.
    /// buttonImageViewClass sets selectFlag and passageFlag, and its Paint handler reads them.
    /// </summary>
    public class oneButtonImageClass
    {

        /// <summary>
        /// Combined buttons hold the OR of their parts' bits, which is what lets the subset tests
        /// in buttonImageViewClass switch them on when all parts are on.
        /// </summary>
        public ushort buttonMask { get; set; }//cellButtonNumの場所にビットオンする場所を作る定義

        /// <summary>
        /// Holds a ButtonData value cast to int; the mouse handlers cast it back when raising
        /// ButtonClick.
        /// </summary>
        public int buttonNum { get; set; }//上記ビットオンする場所を作る定義をButtonNoに書き込む内容

        public oneButtonImageClass()
        {
            selectFlag = false;
        }
        /// ImageButtonが使うマスクビットマップ

        public Bitmap maskBitmap { set; get; }

        /// <summary>
        /// Returns Color.Transparent, whose alpha is 0, whenever GetPixel throws, such as for a
        /// null maskBitmap or a point outside its bounds like a negative client coordinate. Callers
        /// therefore treat those points as misses.
        /// </summary>
        public Color getMaskBitmapPixel(Point point)
        {
            Color c = new Color();
            try
            {
                c = maskBitmap.GetPixel(point.X, point.Y);
            }
            catch
            {
                c = Color.Transparent;
            }
            return c;
        }

        /// 通過状態ビットマップ画像

        Image _passageImage;
        Bitmap passageBmp;
        public Image passageImage
        {
            get
            {
                return _passageImage;
            }
            set
            {
                _passageImage = value;
                if (value != null)
                {
                    // Keeps a Bitmap copy of the assigned image so getPassageImagePixel can read
                    // single pixels.
                    passageBmp = new Bitmap(value);
                }
            }
        }
        /// 選択状態ビットマップ画像
        Image _selectImage;
        Bitmap selectBmp;
        public Image selectImage
        {
            get
            {
                return _selectImage;
            }
            set
            {
                _selectImage = value;
                if (value != null)
                {
                    // Keeps a Bitmap copy of the assigned image so getSelectImagePixel can read
                    // single pixels.
                    selectBmp = new Bitmap(value);
                }
            }
        }

        /// <summary>
        /// Uses the same fallback as getMaskBitmapPixel: Transparent when no copy exists or the
        /// point is outside the image.
        /// </summary>
        public Color getSelectImagePixel(Point point)
        {
            Color c = new Color();
            try
            {
                c = selectBmp.GetPixel(point.X, point.Y);
            }
            catch
            {
                c = Color.Transparent;
            }
            return c;
        }
        /// <summary>
        /// Uses the same fallback as getMaskBitmapPixel: Transparent when no copy exists or the
        /// point is outside the image.
        /// </summary>
        public Color getPassageImagePixel(Point point)
        {
            Color c = new Color();
            try
            {
                c = passageBmp.GetPixel(point.X, point.Y);
            }
            catch
            {
                c = Color.Transparent;
            }
            return c;
        }
        
        /// Attribute
        
        public bool selectFlag { get; set; }

        /// <summary>
        /// Hover state, rewritten by MouseMove according to mouseEnable and drawn after the select
        /// image so it appears above it.
        /// </summary>
        public bool passageFlag { get; set; }
    }
}
