// Stands in for Android.Graphics and Android.Graphics.Drawables (Mono.Android): colours, bitmaps and the
// GradientDrawable the renderers build as backgrounds.
namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            ToArgb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public int ToArgb { get; }

        public static implicit operator int(Color color)
        {
            return color.ToArgb;
        }

        public override string ToString()
        {
            return "#" + ((uint)ToArgb).ToString("X8");
        }
    }

    /// <summary>
    /// Bitmap has no members here, so it carries none of the pixels, size or config of an Android
    /// Bitmap.
    /// </summary>
    public class Bitmap
    {
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }

    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }
        public int Color { get; private set; }
        public int StrokeWidth { get; private set; }
        public int StrokeColor { get; private set; }
        public float CornerRadius { get; private set; }

        public void SetShape(ShapeType shape)
        {
            Shape = shape;
        }

        public void SetColor(int argb)
        {
            Color = argb;
        }

        public void SetStroke(int width, int color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
        }
    }
}
