// Stand-in for the LED controller library SegmentLedClothLib (SLCL): the panel data, its
// segments and LEDs, the mapping-exceptions event, the colour patterns, the rotation and the
// located LEDs. The controllers themselves are devices; Communicator.cs stands in for them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

public static partial class SLCL
{
    /// <summary>Raised for each segment before it keeps its LEDs; the LEDs a handler removes from Leds are gone.</summary>
    public static event EventHandler<LedClothMappingExceptionsEventArgs> OnLedClothMappingExceptionsApplication;

    public enum ColorTypes { Uniform, BorderInBorderPattern, BackgroundInBorderPattern, PrimaryInHalfPattern, SecundaryInHalfPattern }

    public enum ColorMappingPatterns { Uniform, SingleBorder, HalfPlain, HalfPlainWithBorder }

    public sealed class Color
    {
        public Color(UnityEngine.Color color) { R = color.r; G = color.g; B = color.b; }

        public float R { get; private set; }
        public float G { get; private set; }
        public float B { get; private set; }
    }

    public sealed class Vector
    {
        public Vector(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }

    public sealed class ClothKey
    {
        internal ClothKey(ushort id, ushort serialNumber) { Id = id; SerialNumber = serialNumber; }

        public ushort Id { get; private set; }
        public ushort SerialNumber { get; private set; }
        public override string ToString() { return string.Format("#{0} S/N {1}", Id, SerialNumber); }
    }

    public sealed class SegmentKey
    {
        internal SegmentKey(string ip, byte segmentNumber) { Ip = ip; IpAddress = IPAddress.Parse(ip); SegmentNumber = segmentNumber; }

        public string Ip { get; private set; }
        public IPAddress IpAddress { get; private set; }
        public byte SegmentNumber { get; private set; }
    }

    public sealed class Led
    {
        internal Led(ushort x, ushort y, ushort width, ushort height, ushort logicalAddress)
        {
            X = x;
            Y = y;
            RX = width > 1 ? (float)x / (width - 1) : 0f;
            RY = height > 1 ? (float)y / (height - 1) : 0f;
            LogicalAddress = logicalAddress;
        }

        public ushort X { get; private set; }
        public ushort Y { get; private set; }
        public float RX { get; private set; }
        public float RY { get; private set; }
        public ushort LogicalAddress { get; private set; }
        public ColorTypes ColorType { get; internal set; }
        public LedClothSegment Segment { get; internal set; }
    }

    public sealed class LedClothSegment
    {
        private readonly List<Led> m_Leds;

        internal LedClothSegment(SegmentKey key, IEnumerable<Led> leds)
        {
            SegmentKey = key;
            m_Leds = leds.OrderBy(led => led.LogicalAddress).ToList();
            foreach (Led led in m_Leds) led.Segment = this;
        }

        public SegmentKey SegmentKey { get; private set; }
        public int Count { get { return m_Leds.Count; } }
        public IEnumerable<Led> All { get { return m_Leds; } }
    }

    public sealed class LocatedLed
    {
        public LocatedLed(Vector position, Led led, LedClothSegment segment, LedCloth cloth) { Position = position; Led = led; Segment = segment; Cloth = cloth; }

        /// <summary>Metres, Y up.</summary>
        public Vector Position { get; private set; }
        public Led Led { get; private set; }
        public LedClothSegment Segment { get; private set; }
        public LedCloth Cloth { get; private set; }
    }

    public sealed class LedClothMappingExceptionsEventArgs : EventArgs
    {
        internal LedClothMappingExceptionsEventArgs(string ip, ushort serialNumber, byte segmentNumber, byte segmentsCount, IDictionary<ushort, Led> leds)
        {
            ControllerIpAddress = ip;
            SerialNumber = serialNumber;
            SegmentNumber = segmentNumber;
            SegmentsCount = segmentsCount;
            Leds = leds;
        }

        public string ControllerIpAddress { get; private set; }
        public ushort SerialNumber { get; private set; }
        public byte SegmentNumber { get; private set; }
        public byte SegmentsCount { get; private set; }
        public IDictionary<ushort, Led> Leds { get; private set; }
    }

    public sealed class LedCloth
    {
        private static ushort s_LastId;
        private readonly List<LedClothSegment> m_Segments = new List<LedClothSegment>();
        private readonly int m_SegmentsCount;
        private Color[] m_Colors = new Color[0];

        /// <summary>
        /// A cloth of width x height LEDs, one a 1 cm cell, cut into vertical segments of
        /// matrixWidth columns numbered 1..N from the left; only the plugged segments are built.
        /// Each segment's LEDs are addressed 0..n-1 row by row.
        /// </summary>
        internal LedCloth(string ip, ushort clothId, ushort width, ushort height, ushort matrixWidth, ICollection<int> pluggedSegments)
        {
            ClothKey = new ClothKey(++s_LastId, clothId);
            Width = width;
            Height = height;
            m_SegmentsCount = (width + matrixWidth - 1) / matrixWidth;
            for (int number = 1; number <= m_SegmentsCount; number++)
            {
                if (pluggedSegments != null && !pluggedSegments.Contains(number)) continue;
                int firstColumn = (number - 1) * matrixWidth, lastColumn = Math.Min(number * matrixWidth, width) - 1;
                Dictionary<ushort, Led> leds = new Dictionary<ushort, Led>();
                for (int y = 0; y < height; y++)
                    for (int x = firstColumn; x <= lastColumn; x++)
                        leds.Add((ushort)leds.Count, new Led((ushort)x, (ushort)y, width, height, (ushort)leds.Count));
                if (OnLedClothMappingExceptionsApplication != null)
                    OnLedClothMappingExceptionsApplication(this, new LedClothMappingExceptionsEventArgs(ip, clothId, (byte)number, (byte)m_SegmentsCount, leds));
                m_Segments.Add(new LedClothSegment(new SegmentKey(ip, (byte)number), leds.Values));
            }
            Description = string.Format("Panel {0} @ {1} : {2} x {3}, {4} segments", clothId, ip, width, height, m_Segments.Count);
        }

        public event EventHandler OnColorMappingPatternChanged;

        public ClothKey ClothKey { get; private set; }
        public ushort Width { get; private set; }
        public ushort Height { get; private set; }
        public string Description { get; private set; }
        public bool IsComplete { get { return m_Segments.Count == m_SegmentsCount; } }
        public IEnumerable<LedClothSegment> All { get { return m_Segments; } }
        internal IEnumerable<Led> Leds { get { return m_Segments.SelectMany(segment => segment.All); } }
        internal Color[] Colors { get { return m_Colors; } }

        /// <summary>Degrees, clockwise, kept in [0, 360).</summary>
        public double RotationAngle { get; private set; }

        public void Rotate(double angle) { RotationAngle = ((RotationAngle + angle) % 360.0 + 360.0) % 360.0; }
        public void Rotate90CW() { Rotate(90.0); }
        public void Rotate90CCW() { Rotate(-90.0); }
        public void Rotate180() { Rotate(180.0); }

        /// <summary>Patterns are in the cloth's own coordinates; colour 0 is the first of the pattern's types.</summary>
        public void SetColorMapping(ColorMappingPatterns pattern, params Color[] colors)
        {
            foreach (Led led in Leds)
            {
                bool edge = led.X == 0 || led.Y == 0 || led.X == Width - 1 || led.Y == Height - 1;
                bool upper = led.Y < Height / 2.0;
                switch (pattern)
                {
                    case ColorMappingPatterns.Uniform:
                        led.ColorType = ColorTypes.Uniform;
                        break;
                    case ColorMappingPatterns.SingleBorder:
                        led.ColorType = edge ? ColorTypes.BorderInBorderPattern : ColorTypes.BackgroundInBorderPattern;
                        break;
                    case ColorMappingPatterns.HalfPlain:
                        led.ColorType = upper ? ColorTypes.PrimaryInHalfPattern : ColorTypes.SecundaryInHalfPattern;
                        break;
                    case ColorMappingPatterns.HalfPlainWithBorder:
                        led.ColorType = edge ? ColorTypes.BorderInBorderPattern : (upper ? ColorTypes.PrimaryInHalfPattern : ColorTypes.SecundaryInHalfPattern);
                        break;
                }
            }
            m_Colors = colors;
            if (OnColorMappingPatternChanged != null) OnColorMappingPatternChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each LED's position in metres, Y up, relative to the lower-left corner of the box
        /// around the turned cloth: the top-left corner of the LED's cell as the cell lies after the
        /// turn. The cell's centre (0.01 X + 0.005 - 0.005 W, 0.005 H - 0.01 Y - 0.005) is turned
        /// clockwise by RotationAngle, the box's minimum subtracted and (-0.005, +0.005) added.
        /// </summary>
        public IEnumerable<LocatedLed> LocatedLeds()
        {
            double angle = RotationAngle * Math.PI / 180.0, cos = Math.Cos(angle), sin = Math.Sin(angle);
            double halfWidth = 0.005 * Width, halfHeight = 0.005 * Height;
            double minX = -(Math.Abs(halfWidth * cos) + Math.Abs(halfHeight * sin)), minY = -(Math.Abs(halfWidth * sin) + Math.Abs(halfHeight * cos));
            foreach (LedClothSegment segment in m_Segments)
            {
                foreach (Led led in segment.All)
                {
                    double x = 0.01 * led.X + 0.005 - halfWidth, y = halfHeight - 0.01 * led.Y - 0.005;
                    yield return new LocatedLed(new Vector(x * cos + y * sin - minX - 0.005, -x * sin + y * cos - minY + 0.005, 0.0), led, segment, this);
                }
            }
        }
    }
}
