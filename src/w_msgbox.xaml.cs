/*
 * Builds and runs a custom modal message box whose title, message lines and button captions come
 * from application resources, alongside a static class holding names, paths, Win32 imports and
 * shared window state. Each constructor turns a resource message into one text block per
 * '@'-separated segment and picks which of three buttons show from the box type. It then measures
 * the text with GDI+ to choose a fixed window width. Clicking a button stores a MessageBoxResult
 * in messageBoxResult and closes the window, so callers read that field once the dialog returns.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace PeldeNor
{
    public partial class W_Msgbox : Window
    {
        /// <summary>
        /// Stays Cancel unless a click maps the current box type to another result, so closing the
        /// window any other way reports Cancel.
        /// </summary>
        internal MessageBoxResult messageBoxResult = MessageBoxResult.Cancel;

        /// <summary>
        /// Read by ButtonControl and every click handler, so it must be set before ButtonControl
        /// runs.
        /// </summary>
        internal Enum_MsgBoxType MsgBoxType = Enum_MsgBoxType.OK;

        /// <summary>
        /// Builds an empty box for ShowErrorLang, which fills it with literal English text rather
        /// than resource lookups.
        /// </summary>
        internal W_Msgbox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unlike the constructors, this both fills the box and shows it modally, blocking until a
        /// button closes it.
        /// </summary>
        internal void ShowErrorLang()
        {
            Label_Title.Content = Class_DataCenter.DisplayName;

            TextBlock CreateText = new TextBlock();
            CreateText.Style = ResourceToStyle("TextBlock_Message");
            CreateText.Text = "Multilanguage file cannot be loaded.";
            CreateText.Foreground = new SolidColorBrush(Colors.Black);
            StackPanel_Content.Children.Add(CreateText);

            // Set before ButtonControl so the OK case is taken and only the middle button shows.
            MsgBoxType = Enum_MsgBoxType.OK;
            ButtonControl("", "OK", "");
            ParseUISize(DetectStringArea("Arial", 12, new string[] { CreateText.Text }));
            ShowDialog();
        }

        /// <summary>
        /// Every argument but the type is a resource key, not literal text; the window is built
        /// here but not shown.
        /// </summary>
        internal W_Msgbox(Enum_MsgBoxType In_MsgBoxType, string Message, string Button_LeftText, string Button_MiddleText, string Button_RightText)
        {
            InitializeComponent();

            MsgBoxType = In_MsgBoxType;
            Label_Title.Content = Class_DataCenter.DisplayName;

            // '@' splits the resource text into lines; for example "Saved@Restart now?" gives two
            // segments and so two stacked text blocks.
            string[] Msgs = ResourceToString(Message).Split('@');

            foreach (string Msg in Msgs)
            {
                TextBlock CreateText = new TextBlock();
                CreateText.Style = ResourceToStyle("TextBlock_Message");
                CreateText.Text = Msg;
                CreateText.Foreground = new SolidColorBrush(Colors.Black);
                StackPanel_Content.Children.Add(CreateText);
            }

            // All three captions are looked up, though ButtonControl uses only those its box type
            // shows.
            ButtonControl(ResourceToString(Button_LeftText), ResourceToString(Button_MiddleText), ResourceToString(Button_RightText));
            ParseUISize(DetectStringArea("Arial", 12, Msgs));
        }

        /// <summary>
        /// Like the previous constructor, but each occurrence of Replace_Source in every message
        /// segment becomes Replace_Target.
        /// </summary>
        internal W_Msgbox(Enum_MsgBoxType In_MsgBoxType, string Message, string Replace_Source, string Replace_Target, string Button_LeftText, string Button_MiddleText, string Button_RightText)
        {
            InitializeComponent();

            MsgBoxType = In_MsgBoxType;
            Label_Title.Content = Class_DataCenter.DisplayName;

            string[] Msgs = ResourceToString(Message).Split('@');

            for (int Index = 0; Index < Msgs.Length; Index++)
            {
                TextBlock CreateText = new TextBlock();
                CreateText.Style = (Style)FindResource("TextBlock_Message");
                // Replacing after the split keeps an '@' inside Replace_Target literal, and
                // writing back into the array lets the width measurement see the final text.
                Msgs[Index] = Msgs[Index].Replace(Replace_Source, Replace_Target);
                CreateText.Text = Msgs[Index];
                CreateText.Foreground = new SolidColorBrush(Colors.Black);
                StackPanel_Content.Children.Add(CreateText);
            }

            ButtonControl(ResourceToString(Button_LeftText), ResourceToString(Button_MiddleText), ResourceToString(Button_RightText));
            ParseUISize(DetectStringArea("Arial", 12, Msgs));
        }

        /// <summary>
        /// Adds a second replacement applied only to the left button's caption, after its resource
        /// lookup.
        /// </summary>
        internal W_Msgbox(Enum_MsgBoxType In_MsgBoxType, string Message, string Replace_Source, string Replace_Target,
            string Button_LeftText, string Replace_LeftTextSource, string Replace_LeftTextTarget, string Button_MiddleText, string Button_RightText)
        {
            InitializeComponent();

            MsgBoxType = In_MsgBoxType;
            Label_Title.Content = Class_DataCenter.DisplayName;

            string[] Msgs = ResourceToString(Message).Split('@');

            for (int Index = 0; Index < Msgs.Length; Index++)
            {
                TextBlock CreateText = new TextBlock();
                CreateText.Style = (Style)FindResource("TextBlock_Message");
                Msgs[Index] = Msgs[Index].Replace(Replace_Source, Replace_Target);
                CreateText.Text = Msgs[Index];
                CreateText.Foreground = new SolidColorBrush(Colors.Black);
                StackPanel_Content.Children.Add(CreateText);
            }

            ButtonControl(ResourceToString(Button_LeftText).Replace(Replace_LeftTextSource, Replace_LeftTextTarget), ResourceToString(Button_MiddleText), ResourceToString(Button_RightText));
            ParseUISize(DetectStringArea("Arial", 12, Msgs));
        }

        /// <summary>
        /// Centers the window on the primary screen's maximized area using its rendered size; a
        /// 1920-wide area and a 400-wide window give Left = 960 - 200 = 760. ActualWidth and
        /// ActualHeight hold real values only after layout, which is why this runs on Loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double Screen_Width = SystemParameters.MaximizedPrimaryScreenWidth;
            double Screen_Height = SystemParameters.MaximizedPrimaryScreenHeight;

            Left = Screen_Width / 2.0 - ActualWidth / 2.0;
            Top = Screen_Height / 2.0 - ActualHeight / 2.0;
        }

        /// <summary>
        /// OK shows only the middle button with In_String2; YesNo and OKCancel both show left and
        /// right with In_String1 and In_String3. Any other type leaves the XAML defaults.
        /// </summary>
        private void ButtonControl(string In_String1, string In_String2, string In_String3)
        {
            switch (MsgBoxType)
            {
                case Enum_MsgBoxType.OK:
                    Button_Left.Visibility = Visibility.Collapsed;
                    Button_Middle.Visibility = Visibility.Visible;
                    Button_Middle.Content = In_String2;
                    Button_Right.Visibility = Visibility.Collapsed;
                    break;

                case Enum_MsgBoxType.YesNo:
                    Button_Left.Visibility = Visibility.Visible;
                    Button_Left.Content = In_String1;
                    Button_Middle.Visibility = Visibility.Collapsed;
                    Button_Right.Visibility = Visibility.Visible;
                    Button_Right.Content = In_String3;
                    break;

                case Enum_MsgBoxType.OKCancel:
                    Button_Left.Visibility = Visibility.Visible;
                    Button_Left.Content = In_String1;
                    Button_Middle.Visibility = Visibility.Collapsed;
                    Button_Right.Visibility = Visibility.Visible;
                    Button_Right.Content = In_String3;
                    break;
            }
        }

        /// <summary>
        /// Turns the widest measured line into a fixed width and applies it to every text block and
        /// the frame, grid, drag strip and title so they line up. A null or empty array, which
        /// DetectStringArea returns on failure, leaves the XAML sizes.
        /// </summary>
        private void ParseUISize(TextSize[] In_TextSize)
        {
            if (In_TextSize != null && In_TextSize.Length > 0)
            {
                double Width = 0;

                foreach (TextSize Data in In_TextSize)
                {
                    if (Data.Width > Width)
                        Width = Data.Width;
                }

                Width += 20;

                // A widest line of 310 becomes 330 after padding; 3.3 is over 3, so the width is
                // 400. 260 becomes 280 and falls to 350, and anything over 400 after padding gives
                // 500.
                if (Width / 100.0 > 5.0)
                    Width = 500;
                else if (Width / 100.0 > 4.0)
                    Width = 500;
                else if (Width / 100.0 > 3.0)
                    Width = 400;
                else
                    Width = 350;

                foreach (UIElement UIElement_Content in StackPanel_Content.Children)
                {
                    if (UIElement_Content != null && UIElement_Content is TextBlock)
                        (UIElement_Content as TextBlock).Width = Width;
                }

                StackPanel_Frame.Width = Width;
                Grid_Main_Msgbox.Width = Width;
                ThumbTop.Width = Width;
                // The drag strip takes the title label's height so it covers the title area.
                ThumbTop.Height = Label_Title.Height;
                Label_Title.Width = Width;
            }
        }

        /// <summary>
        /// Measures each string with a GDI+ Graphics from a temporary WinForms control, in points,
        /// with a layout width of 480 so longer text wraps and no reported width exceeds 480.
        /// Returns one size per string in input order, or null for null or empty input or if any
        /// step throws.
        /// </summary>
        internal TextSize[] DetectStringArea(string In_FontFamily, int In_FontSize, string[] In_String)
        {
            if (In_String != null && In_String.Length > 0)
            {
                try
                {
                    TextSize[] TextSize = new TextSize[In_String.Length];

                    // The using blocks dispose the font, graphics and control even when measuring
                    // throws.
                    using (System.Windows.Forms.Control control = new System.Windows.Forms.Control())
                    using (System.Drawing.Graphics graphics = control.CreateGraphics())
                    using (System.Drawing.Font font = new System.Drawing.Font(In_FontFamily, In_FontSize))
                    {
                        // Points match the font's default unit, so the sizes and the 480 limit
                        // share its scale.
                        graphics.PageUnit = System.Drawing.GraphicsUnit.Point;

                        for (int Index = 0; Index < In_String.Length; Index++)
                        {
                            System.Drawing.SizeF size = graphics.MeasureString(In_String[Index], font, 480);
                            TextSize[Index] = new TextSize();
                            TextSize[Index].Width = size.Width;
                            TextSize[Index].Height = size.Height;
                        }
                    }

                    return TextSize;
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// TryFindResource searches this window, its logical parents and the application resources;
        /// returns the resource's ToString value, or null when the key is not found.
        /// </summary>
        internal string ResourceToString(string ResourcesName)
        {
            if (TryFindResource(ResourcesName) != null)
                return TryFindResource(ResourcesName).ToString();
            else
                return null;
        }

        /// <summary>
        /// Returns null for an unknown key; the cast throws if the resource found is not a Style.
        /// </summary>
        internal Style ResourceToStyle(string ResourcesName)
        {
            if (TryFindResource(ResourcesName) != null)
                return (Style)TryFindResource(ResourcesName);
            else
                return null;
        }

        /// <summary>
        /// Lets the borderless window be dragged by its top strip; DragMove moves it while the left
        /// mouse button stays pressed.
        /// </summary>
        private void ThumbTop_Move(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Left is the affirmative button: OK for OKCancel, Yes for YesNo.
        /// </summary>
        private void Button_Left_Click(object sender, RoutedEventArgs e)
        {
            switch (MsgBoxType)
            {
                case Enum_MsgBoxType.OKCancel:
                    messageBoxResult = MessageBoxResult.OK;
                    break;

                case Enum_MsgBoxType.YesNo:
                    messageBoxResult = MessageBoxResult.Yes;
                    break;
            }

            Close();
        }

        /// <summary>
        /// Only the OK type maps this button, the sole visible one in that layout.
        /// </summary>
        private void Button_Middle_Click(object sender, RoutedEventArgs e)
        {
            switch (MsgBoxType)
            {
                case Enum_MsgBoxType.OK:
                    messageBoxResult = MessageBoxResult.OK;
                    break;
            }

            Close();
        }

        /// <summary>
        /// Right is the negative button, giving Cancel or No.
        /// </summary>
        private void Button_Right_Click(object sender, RoutedEventArgs e)
        {
            switch (MsgBoxType)
            {
                case Enum_MsgBoxType.OKCancel:
                    messageBoxResult = MessageBoxResult.Cancel;
                    break;

                case Enum_MsgBoxType.YesNo:
                    messageBoxResult = MessageBoxResult.No;
                    break;
            }

            Close();
        }

        /// <summary>
        /// Selects both the button layout in ButtonControl and the result each click handler
        /// records.
        /// </summary>
        internal enum Enum_MsgBoxType
        {
            OK = 0,
            YesNo = 1,
            OKCancel = 2
        }

        /// <summary>
        /// One measured string's size in points as filled by DetectStringArea; ParseUISize reads
        /// only Width.
        /// </summary>
        internal struct TextSize
        {
            public double Width { get; set; }
            public double Height { get; set; }
        }
    }   

    /// <summary>
    /// Static values and state shared across the program; the window, tray and thread references
    /// start as null.
    /// </summary>
    internal static class Class_DataCenter
    {
        // Project Information
        internal static string ProjectName = "PELRAVEL RAMDisk";
        internal static string ProcessName = "PeldeNor";
        internal static string DisplayName = "PELRAVEL RAMDisk";
        internal static Uri Uri_Icon = new Uri("pack://application:,,,/Images/PeldeNor.ico");
        internal static string ServiceName = "PeldeNor_Service";
        internal static string CurrentWorkPath = AppDomain.CurrentDomain.BaseDirectory;

        internal const int HWND_BROADCAST = 0xffff;
        public const int WM_DEVICECHANGE = 0x219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        /// <summary>
        /// PostMessage queues a message without waiting for it to be handled; with HWND_BROADCAST
        /// it goes to every top-level window.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool PostMessage(IntPtr hwnd, Int32 msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Returns the same number for the same string system-wide, so separate processes can agree
        /// on a custom message.
        /// </summary>
        [DllImport("user32")]
        internal static extern int RegisterWindowMessage(string message);

        /// <summary>
        /// Built once from the SystemDrive environment variable when the class is first used.
        /// </summary>
        internal static string AdvanceDB = Environment.GetEnvironmentVariable("SystemDrive") + "\\PELRAVEL\\RAMDisk\\AdvanceDB.db";

        internal static bool Support_RAMDisk_Red = false;
        internal static bool Support_RAMDisk_White = false;
        
        internal static System.Windows.Forms.ContextMenuStrip contextMenuStrip = null;
        internal static System.Windows.Forms.NotifyIcon notifyIcon = null;
        internal static bool APPStatus = true;

        internal static ThreadStart ThreadStart_Timer = null;
        internal static Thread Thread_Timer = null;

        /// <summary>
        /// Registered at type initialization from a fixed string, so every process using this class
        /// gets the same number.
        /// </summary>
        internal static readonly int WM_SHOWAPP = Class_DataCenter.RegisterWindowMessage("WM_SHOWAPP_PeldeNor");

        internal static W_Information Information = null;
        internal static bool Information_Status = false;

        /// <summary>
        /// Write-only busy switch: true sets the application-wide wait cursor and shows the main
        /// window's mask canvas, false restores both. MainWindow must be set first or the setter
        /// throws.
        /// </summary>
        internal static bool MouseBusy
        {
            set
            {
                if (value)
                {
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                    MainWindow.Canvas_Mask.Visibility = Visibility.Visible;
                }
                else
                {
                    // Null clears the override so each element's own cursor applies again.
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    MainWindow.Canvas_Mask.Visibility = Visibility.Hidden;
                }
            }
        }

        internal static W_MainWindow MainWindow = null;
    }
}
