/*
 * Plays an animated GIF resource on a WPF Canvas by stacking one Image per frame. SetGIFAnimation
 * loads the resource into a GifBitmapDecoder for the frame bitmaps and keeps a copy of the raw
 * bytes. ParseGIFData walks the GIF block structure over those bytes to read each frame's offset,
 * size and delay, adding a collapsed GIFFrame child per image descriptor. A DispatcherTimer then
 * reveals the children one at a time, waiting each revealed frame's delay, so later frames draw
 * over earlier ones. Canvas child index and decoder frame index are treated as the same number,
 * and CurFrameIndex is shared by parsing and playback.
 */
using System.IO;
using System.Text;
using System.Windows.Resources;
using System.Windows;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;

namespace PeldeNor
{
    /// <summary>
    /// One frame shown as an Image, plus the position, disposal method and delay in milliseconds
    /// read from the GIF bytes; playback reads DelayTime from it.
    /// </summary>
    public class GIFFrame : Image
    {
        public int Left;
        public int Top;
        public int DisposalMethod;
        public int DelayTime;
    }
    public class CGIFParse
    {
        /// <summary>
        /// Pauses any running playback and resets the frame index before loading, so an old timer
        /// cannot tick while the canvas is rebuilt. Nothing is set up when sri is null or the
        /// stream is empty. Frames are appended to TargetCanvas.Children, so the canvas must start
        /// empty for child indices to match frame indices.
        /// </summary>
        public bool SetGIFAnimation(string ResourceUri, Canvas TargetCanvas, bool AutoStart = false, bool AutoRepeat = false)
        {
            Pause();
            CurFrameIndex = 0;
            StreamResourceInfo sri = Application.GetResourceStream(new Uri(ResourceUri));
            if (sri != null)
            {
                this.TargetCanvas = TargetCanvas;
                this.AutoStart = AutoStart;
                this.AutoRepeat = AutoRepeat;
                // OnLoad decodes all frames now, which lets the stream be rewound, read again
                // below and then closed.
                _GifBitmapDecoder = new GifBitmapDecoder(sri.Stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                _FramesCounts = _GifBitmapDecoder.Frames.Count;
                int len = (int)sri.Stream.Length;
                if (len > 0)
                {
                    // Rewinds because the decoder has already read the stream; the full bytes are
                    // kept for ParseGIFData's own block walk.
                    sri.Stream.Position = 0;
                    using (BinaryReader reader = new BinaryReader(sri.Stream))
                    {
                        GIFDataBytes = reader.ReadBytes(len);
                    }
                    sri.Stream.Close();
                    sri.Stream.Dispose();
                    ParseGIFData();
                }

            }
            return false;
        }

        public int FramesCounts
        {
            // Stays -1 until a resource has been decoded, so loops bounded by it do nothing before
            // then.
            get { return _GifBitmapDecoder == null ? -1 : _FramesCounts; }
        }

        /// <summary>
        /// Restarts from the first frame: setting the index to the frame count makes the next tick
        /// take the end-of-cycle branch, and Enforce makes that branch rewind once even when
        /// AutoRepeat is off. Does nothing before a successful parse, since only that creates the
        /// timer.
        /// </summary>
        public void Start()
        {
            if (_DispatcherTimer != null)
            {
                CurFrameIndex = FramesCounts;
                Enforce = true;
                _DispatcherTimer.Stop();
                _DispatcherTimer.Start();
            }
        }

        public void Pause()
        {
            if (_DispatcherTimer != null)
                _DispatcherTimer.Stop();
        }

        /// <summary>
        /// Shows frame 0 as the background and hides every later frame child; needs a decoded
        /// resource and TargetCanvas to be set.
        /// </summary>
        public void Stop()
        {
            TargetCanvas.Background = new ImageBrush(_GifBitmapDecoder.Frames[0]);
            for (int i = 1; i < FramesCounts; i++)
                TargetCanvas.Children[i].Visibility = Visibility.Collapsed;

            if (_DispatcherTimer != null)
                _DispatcherTimer.Stop();
        }

        // Private members

        private DispatcherTimer _DispatcherTimer = null;
        private GifBitmapDecoder _GifBitmapDecoder = null;
        private byte[] GIFDataBytes = null;
        /// <summary>
        /// Read position in GIFDataBytes shared by all the Parse methods; each one advances it past
        /// the block it reads, and -1 marks the trailer.
        /// </summary>
        private int CurByteIndex = 0;
        /// <summary>
        /// Counts image descriptors while parsing, then indexes the next child to reveal during
        /// playback.
        /// </summary>
        private int CurFrameIndex = 0;
        public int _FramesCounts = 0;
        public double ImageWidth = 0;
        public double ImageHeight = 0;
        /// <summary>
        /// Frame being filled between a graphic control extension and its image descriptor.
        /// </summary>
        private GIFFrame GIFFrameBuffer = null;
        private Canvas TargetCanvas = null;
        private int NumberOfLoops = -1;
        private bool AutoStart = false;
        private bool AutoRepeat = false;
        /// <summary>
        /// Set by Start to force one rewind at the end of the cycle; cleared when used.
        /// </summary>
        private bool Enforce = false;


        private bool ParseGIFData()
        {
            // The first six bytes are the GIF signature and version.
            string head = Encoding.ASCII.GetString(GIFDataBytes, 0, 6);
            CurByteIndex = 6;

            if (head.Equals("GIF87a") || head.Equals("GIF89a"))
            {
                GIFFrameBuffer = new GIFFrame();
                // Logical screen descriptor: little-endian width and height, then a packed byte
                // whose top bit flags a global color table; the whole descriptor is seven bytes.
                ImageWidth = BitConverter.ToUInt16(GIFDataBytes, CurByteIndex);
                ImageHeight = BitConverter.ToUInt16(GIFDataBytes, CurByteIndex + 2);
                byte lspDataBlock = GIFDataBytes[CurByteIndex + 4];
                bool hasGlobalColorTable = ((lspDataBlock & 0x80) > 0);
                CurByteIndex += 7;

                if (hasGlobalColorTable)
                {
                    // The low three bits N give 2^(N+1) RGB entries, e.g. N=7 gives 256 entries,
                    // so 768 bytes are skipped.
                    int sizeOfGlobalColorTable = lspDataBlock & 0x07;
                    sizeOfGlobalColorTable = (int)Math.Pow(2, sizeOfGlobalColorTable + 1) * 3;
                    CurByteIndex += sizeOfGlobalColorTable;
                }

                // Each call consumes one block and returns the new position; the trailer returns
                // -1.
                while (CurByteIndex != -1)
                {
                    CurByteIndex = ParseBlockData();
                }
                // Frame 0 also becomes the canvas background, and the canvas takes its size from
                // the first frame child.
                TargetCanvas.Background = new ImageBrush(_GifBitmapDecoder.Frames[0]);
                TargetCanvas.Width = (TargetCanvas.Children[0] as Image).Width;
                TargetCanvas.Height = (TargetCanvas.Children[0] as Image).Height;

                CurFrameIndex = 0;
                _DispatcherTimer = new DispatcherTimer(DispatcherPriority.Render);
                _DispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
                // A zero interval makes the first tick come as soon as the timer starts.
                _DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 0);
                if (AutoStart)
                    _DispatcherTimer.Start();
                return true;
            }
            else
                return false;
        }

        //parse from 0x21 --> 0x00
        private int ParseBlockData()
        {
            // Dispatches on the block introducer: 0x21 extension, 0x2C image descriptor, 0x3B
            // trailer; any other byte stops parsing with an exception.
            switch (GIFDataBytes[CurByteIndex])
            {
                case 0x21:
                    //contain a single sub-block
                    if (GIFDataBytes[CurByteIndex + 1] == 0xF9)
                        return ParseGraphicControlExtension();
                    else
                        return ParseExtensionBlock();
                case 0x2c:
                    // Each image descriptor becomes a collapsed child, so the child index equals
                    // the decoder frame index; a fresh buffer then collects the next frame's
                    // control data.
                    ParseGraphicBlock();
                    GIFFrameBuffer.Visibility = Visibility.Collapsed;
                    TargetCanvas.Children.Add(GIFFrameBuffer);
                    CurFrameIndex++;
                    GIFFrameBuffer = new GIFFrame();
                    return CurByteIndex;
                case 0x3b:
                    return -1;
                default:
                    throw new Exception("GIF format incorrect: missing graphic block or special-purpose block. ");
            }
        }

        private int ParseGraphicControlExtension()
        {
            // Layout is introducer, 0xF9 label, block size, packed byte, two-byte delay. The
            // disposal method is bits 2-4 of the packed byte; the delay is in hundredths of a
            // second, so a stored 10 becomes 100 ms.
            int blocksLen = GIFDataBytes[CurByteIndex + 2];
            byte bitField = GIFDataBytes[CurByteIndex + 3];
            GIFFrameBuffer.DisposalMethod = (bitField & 0x1C) >> 2;
            GIFFrameBuffer.DelayTime = BitConverter.ToUInt16(GIFDataBytes, CurByteIndex + 4) * 10;

            // Passing introducer, label, size byte and block lands on the sub-block chain; each
            // size byte N is skipped with its N bytes until the 0x00 terminator, which the final
            // increment passes.
            CurByteIndex += blocksLen + 2 + 1;

            while (GIFDataBytes[CurByteIndex] != 0x00)
                CurByteIndex += GIFDataBytes[CurByteIndex] + 1;

            CurByteIndex++;
            return CurByteIndex;
        }

        private int ParseGraphicBlock()
        {
            // CurFrameIndex has counted the earlier descriptors, so this picks the matching
            // decoder frame.
            GIFFrameBuffer.Source = _GifBitmapDecoder.Frames[CurFrameIndex];
            // Offsets 1, 3, 5 and 7 after 0x2C hold little-endian left, top, width and height; the
            // margin positions the child on the canvas.
            GIFFrameBuffer.Left = BitConverter.ToUInt16(GIFDataBytes, CurByteIndex + 1);
            GIFFrameBuffer.Top = BitConverter.ToUInt16(GIFDataBytes, CurByteIndex + 3);
            GIFFrameBuffer.Width = BitConverter.ToUInt16(GIFDataBytes, CurByteIndex + 5);
            GIFFrameBuffer.Height = BitConverter.ToUInt16(GIFDataBytes, CurByteIndex + 7);
            GIFFrameBuffer.Margin = new Thickness(GIFFrameBuffer.Left, GIFFrameBuffer.Top, 0, 0);
            // Moves onto the packed byte; a local color table, sized as for the global one,
            // follows it.
            CurByteIndex += 9;
            byte localColorTableField = GIFDataBytes[CurByteIndex];
            bool hasLocalColorTable = ((localColorTableField & 0x80) > 0);
            if (hasLocalColorTable)
            {
                int sizeOfLocalColorTable = localColorTableField & 0x07;
                sizeOfLocalColorTable = (int)Math.Pow(2, sizeOfLocalColorTable + 1) * 3;
                CurByteIndex += sizeOfLocalColorTable;
            }

            // These two increments pass the packed byte and the LZW minimum code size byte,
            // reaching the first image data sub-block.
            CurByteIndex++;

            CurByteIndex++;
            // Each sub-block is a size byte plus that many bytes, e.g. a size of 255 moves the
            // index 256 bytes; a zero size ends the data and is passed below.
            while (GIFDataBytes[CurByteIndex] != 0x00)
            {
                CurByteIndex += GIFDataBytes[CurByteIndex];
                CurByteIndex++;
            }

            CurByteIndex++;

            return CurByteIndex;
        }

        private int ParseExtensionBlock()
        {
            int blockLen = GIFDataBytes[CurByteIndex + 2];
            if (GIFDataBytes[CurByteIndex + 1] == 0xFF)
            {
                if (blockLen > 10)
                {
                    string label = Encoding.ASCII.GetString(GIFDataBytes, CurByteIndex + 3, 8);
                    if (label.Equals("NETSCAPE"))
                    {
                        NumberOfLoops = BitConverter.ToUInt16(GIFDataBytes, CurByteIndex + 16);
                        if (NumberOfLoops > 0) { NumberOfLoops++; }
                    }
                }
            }
            // Any extension other than 0xF9 is skipped the same way: first block by its size byte,
            // then further sub-blocks up to the terminator.
            CurByteIndex += blockLen + 2 + 1;
            while (GIFDataBytes[CurByteIndex] != 0x00)
                CurByteIndex += GIFDataBytes[CurByteIndex] + 1;

            CurByteIndex++;
            return CurByteIndex;
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so that the new Interval applies from the next Start.
            _DispatcherTimer.Stop();
            if (CurFrameIndex < FramesCounts)
            {
                // Reveals the next child over those already shown and waits that frame's delay
                // before the following one.
                TargetCanvas.Children[CurFrameIndex].Visibility = Visibility.Visible;
                _DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, (TargetCanvas.Children[CurFrameIndex] as GIFFrame).DelayTime);
                _DispatcherTimer.Start();
                CurFrameIndex++;
            }
            else
            {
                // After the last frame, playback stops unless Start requested a rewind or
                // AutoRepeat is set; a rewind collapses every child but the first and ticks again
                // at once from index 0.
                if (Enforce || AutoRepeat)
                {
                    Enforce = false;
                    for (int i = 1; i < FramesCounts; i++)
                        TargetCanvas.Children[i].Visibility = Visibility.Collapsed;

                    _DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 0);
                    _DispatcherTimer.Start();
                    CurFrameIndex = 0;
                }
            }
        }
    }

}
