using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace DCAndroidPort.CustomControls
{
    /// <summary>
    /// Ring progress view with a faint full ring behind an arc that starts at the top and runs
    /// clockwise.
    /// </summary>
    internal class CustomCircularProgressBar : View
    {
        private Paint backgroundPaint;
        private Paint progressPaint;
        private RectF rectF;
        private int progress;
        private int max = 100; // Default maximum value
        private int strokeWidth = 22; // Stroke width in pixels

        public CustomCircularProgressBar(Context context) : base(context)
        {
            Init();
        }

        public CustomCircularProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        private void Init()
        {
            // Initialize paint objects

            // Background paint with transparent fill and black stroke
            backgroundPaint = new Paint(PaintFlags.AntiAlias)
            {
                Color = Color.Argb(76, 0, 0, 0), // 30% black
                StrokeWidth = strokeWidth,
                StrokeCap = Paint.Cap.Round
            };
            backgroundPaint.SetStyle(Paint.Style.Stroke);

            // Progress paint with transparent fill and black stroke
            progressPaint = new Paint(PaintFlags.AntiAlias)
            {
                Color = Color.Black,
                StrokeWidth = strokeWidth,
                StrokeCap = Paint.Cap.Round
            };
            progressPaint.SetStyle(Paint.Style.Stroke);

            rectF = new RectF();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // Calculate dimensions
            int width = Width;
            int height = Height;
            // The stroke width is taken off the smaller side so the stroke stays inside the view.
            // For a 200x300 view this gives a diameter of 178 and a box from 11 to 189.
            int diameter = System.Math.Min(width, height) - strokeWidth;

            // Define the bounding rectangle for the arc
            rectF.Set(
                strokeWidth / 2f, 
                strokeWidth / 2f, 
                diameter + strokeWidth / 2f, 
                diameter + strokeWidth / 2f);

            // Draw the background arc
            canvas.DrawOval(rectF, backgroundPaint);

            // Example: progress 25 of 100 gives a 90 degree sweep. Max 0 divides by zero in
            // floating point.
            float sweepAngle = 360 * progress / (float)max;

            // Draw the progress arc
            canvas.DrawArc(rectF, -90, // Start from top
                sweepAngle, 
                false, 
                progressPaint);
        }

        public void SetProgress(int progress)
        {
            // Clamped to 0..max against the current max, so call SetMax before SetProgress when
            // raising max.
            this.progress = System.Math.Max(0, System.Math.Min(progress, max));
            Invalidate(); // Redraw the view
        }

        public void SetMax(int max)
        {
            // The current progress is not reclamped, so it can exceed a lowered max until it is
            // set again.
            this.max = max;
            Invalidate(); // Update the progress bar if max changes
        }
    }
}
