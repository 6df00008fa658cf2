// Stand-in for the phone platform: Android.Graphics (values are kept; nothing is drawn, there is no renderer).
namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }
        public int ToArgb { get; }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha << 24 | red << 16 | green << 8 | blue);
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1 }

    public class Paint : Java.Lang.Object
    {
        public enum Cap { Round = 1 }
        public enum Style { Stroke = 1 }

        public Paint(PaintFlags flags) { Flags = flags; }

        public PaintFlags Flags { get; }
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public Cap StrokeCap { get; set; }
        public Style PaintStyle { get; private set; }

        public void SetStyle(Style style) => PaintStyle = style;
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;

        public void Set(float left, float top, float right, float bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// Both draw calls are empty in this stub, so nothing is drawn; Android draws the shape
        /// with the given paint.
        /// </summary>
        public void DrawOval(RectF oval, Paint paint) { }
        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) { }
    }
}
