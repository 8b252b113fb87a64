/*
 * Draws the outlines of detected barcodes as quadrilaterals over the screen and reports which one
 * the user taps. The constructor scales the raw corner coordinates once. On each draw, OnDraw
 * reads the current display rotation and hands off to a portrait, inverse portrait or landscape
 * routine. That routine maps each group of eight values (four x,y corners) to screen space. The
 * first draw that produces outlines also stores them in paths, and OnTouchEvent hit-tests a press
 * against those stored polygons to raise PathIndexSelected with the matching index or -1.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Graphics;
using System.Collections.Generic;
using Plugin.CortexDecoderUnifiedXF.Abstractions;

using Point = Xamarin.Forms.Point;

namespace Plugin.CortexDecoderUnifiedXF
{
    public class BarcodeOverlayView : View
    {
        float mWidth;
        float screenDiffX;
        float screenDiffY;
        float mHeight;
        float[] pointsArray;

        Context mContext;

        /// <summary>
        /// Shared by every instance, so each new overlay takes the next ID in creation order.
        /// </summary>
        static int counter = 0;

        private int ID;

        string m_rgbHexString;
        float m_lineWidth;

        /// <summary>
        /// Closed polygons of five points each, with the first corner repeated at the end, in the
        /// same screen coordinates that were drawn; OnTouchEvent searches them by index.
        /// </summary>
        internal List<Point[]> paths;

        /// <summary>
        /// Raised on a press with the index into paths of the first polygon hit, or -1 when none is
        /// hit.
        /// </summary>
        internal event EventHandler<int> PathIndexSelected;

        public BarcodeOverlayView(Context context, int[] points, float screenWidth, float screenHeight, float screenWidthDiff, float screenHeightDiff, float heightRatio, float widthRatio, string rgbHexString, float lineWidth) : base(context)
        {
            ID = counter;
            counter++;

            // Every coordinate, x or y alike, is multiplied by heightRatio, so a corner value of
            // 100 with a ratio of 1.5 becomes 150.
            pointsArray = new float[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                pointsArray[i] = points[i] * heightRatio;
            }

            mWidth = screenWidth;
            mHeight = screenHeight;
            screenDiffX = screenWidthDiff;
            screenDiffY = screenHeightDiff;

            mContext = context;

            m_rgbHexString = rgbHexString;
            m_lineWidth = lineWidth;

            paths = new List<Point[]>();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // Rotation is read at each draw, so the same points are mapped differently if the
            // device turns between draws; any other rotation value draws nothing.
            switch (Android.Runtime.Extensions.JavaCast<IWindowManager>(Android.App.Application.Context.GetSystemService(Context.WindowService)).DefaultDisplay.Rotation)
            {
                case SurfaceOrientation.Rotation0:
                    drawPortrait(canvas, SurfaceOrientation.Rotation0);
                    break;
                case SurfaceOrientation.Rotation90:
                    drawLandscape(canvas, SurfaceOrientation.Rotation90);
                    break;
                case SurfaceOrientation.Rotation180:
                    drawPortrait(canvas, SurfaceOrientation.Rotation180);
                    break;
                case SurfaceOrientation.Rotation270:
                    drawLandscape(canvas, SurfaceOrientation.Rotation270);
                    break;
                default:
                    break;
            }
        }

        private void drawPortrait(Canvas c, SurfaceOrientation rotation)
        {
            var paint = new Paint();
            // ParseColor throws on a string it cannot read, so a bad color string fails at the
            // first draw rather than at construction.
            paint.Color = Color.ParseColor(m_rgbHexString);
            paint.SetStyle(Paint.Style.Stroke);
            paint.StrokeWidth = m_lineWidth;

            var empty = paths.Count == 0;

            if (rotation == SurfaceOrientation.Rotation180)
            {
                inversePortrait(c, paint);
                return;
            }

            int index = 0;
            // Integer division means values past the last full group of eight are ignored, and an
            // array shorter than eight draws nothing.
            int numSets = pointsArray.Length / 8;
            for (int i = 0; i < numSets; i++)
            {
                var path = new Path();
                // Portrait swaps axes and mirrors x: screen x is mWidth minus the source y, and
                // screen y is the source x. With mWidth 1080, a corner (200, 300) and zero diffs,
                // the point lands at (780, 200).
                path.MoveTo((mWidth + -1 * pointsArray[index + 1] - screenDiffX), (pointsArray[index] - screenDiffY));
                path.LineTo((mWidth + -1 * pointsArray[index + 3] - screenDiffX), (pointsArray[index + 2] - screenDiffY));
                path.LineTo((mWidth + -1 * pointsArray[index + 5] - screenDiffX), (pointsArray[index + 4] - screenDiffY));
                path.LineTo((mWidth + -1 * pointsArray[index + 7] - screenDiffX), (pointsArray[index + 6] - screenDiffY));
                path.LineTo((mWidth + -1 * pointsArray[index + 1] - screenDiffX), (pointsArray[index] - screenDiffY));

                c.DrawPath(path, paint);


                var mPath = new Point[]{
                   new Point((mWidth + -1 * pointsArray[index + 1] - screenDiffX), (pointsArray[index] - screenDiffY)),
                    new Point((mWidth + -1 * pointsArray[index + 3] - screenDiffX), (pointsArray[index + 2] - screenDiffY)),
                    new Point((mWidth + -1 * pointsArray[index + 5] - screenDiffX), (pointsArray[index + 4] - screenDiffY)),
                    new Point((mWidth + -1 * pointsArray[index + 7] - screenDiffX), (pointsArray[index + 6] - screenDiffY)),
                    new Point((mWidth + -1 * pointsArray[index + 1] - screenDiffX), (pointsArray[index] - screenDiffY))
                };


                // Outlines are stored only when paths was empty at the start of this draw, so
                // redraws never add duplicates; the stored shapes keep the orientation of the
                // first draw that produced any.
                if (empty) paths.Add(mPath);

                index += 8;
            }
        }

        private void drawLandscape(Canvas c, SurfaceOrientation rotation)
        {
            float xAdjust = 0.0f;
            float yAdjust = 0.0f;
            float xRatio = 1.0f;
            float yRatio = 1.0f;

            // For 270 both axes are negated and shifted back into view: x becomes mWidth - px +
            // screenDiffX and y becomes mHeight - py - screenDiffY. With mWidth 1920, mHeight
            // 1080, corner (100, 200) and zero diffs, that gives (1820, 880).
            if (rotation == SurfaceOrientation.Rotation270)
            {
                // The cast drops any fraction of mWidth before the offset is added.
                xAdjust = (int)mWidth + screenDiffX;
                yAdjust = (mHeight * -1) + screenDiffY;
                xRatio *= -1.0f;
                yRatio *= -1.0f;
            }
            else
            {
                // For 90 the corner is used unrotated, shifted right by screenDiffX and up by
                // screenDiffY.
                xAdjust = screenDiffX;
                yAdjust = screenDiffY;
            }

            var empty = paths.Count == 0;

            var paint = new Paint();
            paint.Color = Color.ParseColor(m_rgbHexString);
            paint.SetStyle(Paint.Style.Stroke);
            paint.StrokeWidth = m_lineWidth;

            int index = 0;
            int numSets = pointsArray.Length / 8;
            for (int i = 0; i < numSets; i++)
            {
                var path = new Path();
                path.MoveTo(pointsArray[index] * xRatio + xAdjust, pointsArray[index + 1] * yRatio - yAdjust);
                path.LineTo(pointsArray[index + 2] * xRatio + xAdjust, pointsArray[index + 3] * yRatio - yAdjust);
                path.LineTo(pointsArray[index + 4] * xRatio + xAdjust, pointsArray[index + 5] * yRatio - yAdjust);
                path.LineTo(pointsArray[index + 6] * xRatio + xAdjust, pointsArray[index + 7] * yRatio - yAdjust);
                path.LineTo(pointsArray[index] * xRatio + xAdjust, pointsArray[index + 1] * yRatio - yAdjust);

                c.DrawPath(path, paint);

                var pointsPath = new Point[]
                {
                  new Point(pointsArray[index] * xRatio + xAdjust, pointsArray[index + 1] * yRatio - yAdjust),
                  new Point(pointsArray[index + 2] * xRatio + xAdjust, pointsArray[index + 3] * yRatio - yAdjust),
                  new Point(pointsArray[index + 4] * xRatio + xAdjust, pointsArray[index + 5] * yRatio - yAdjust),
                  new Point(pointsArray[index + 6] * xRatio + xAdjust, pointsArray[index + 7] * yRatio - yAdjust),
                  new Point(pointsArray[index] * xRatio + xAdjust, pointsArray[index + 1] * yRatio - yAdjust)
                };


                index += 8;

                if (empty) paths.Add(pointsPath);
            }
        }

        private void inversePortrait(Canvas c, Paint paint)
        {
            var empty = paths.Count == 0;

            int index = 0;
            int numSets = pointsArray.Length / 8;
            for (int i = 0; i < numSets; i++)
            {
                var path = new Path();

                // Upside-down portrait swaps axes and mirrors y: screen x is the source y minus
                // screenDiffX, and screen y is mHeight minus the source x minus screenDiffY. So
                // corner (200, 300) with mHeight 1920 and zero diffs lands at (300, 1720).
                float x1 = pointsArray[index + 1];
                float y1 = -1f * pointsArray[index];
                float x2 = pointsArray[index + 3];
                float y2 = -1f * pointsArray[index + 2];
                float x3 = pointsArray[index + 5];
                float y3 = -1f * pointsArray[index + 4];
                float x4 = pointsArray[index + 7];
                float y4 = -1f * pointsArray[index + 6];

                path.MoveTo(x1 - screenDiffX, y1 + mHeight - screenDiffY);
                path.LineTo(x2 - screenDiffX, y2 + mHeight - screenDiffY);
                path.LineTo(x3 - screenDiffX, y3 + mHeight - screenDiffY);
                path.LineTo(x4 - screenDiffX, y4 + mHeight - screenDiffY);
                path.LineTo(x1 - screenDiffX, y1 + mHeight - screenDiffY);

                c.DrawPath(path, paint);

                var pointsPath = new Point[]
                {
                    new Point(x1 - screenDiffX, y1 + mHeight - screenDiffY),
                    new Point(x2 - screenDiffX, y2 + mHeight - screenDiffY),
                    new Point(x3 - screenDiffX, y3 + mHeight - screenDiffY),
                    new Point(x4 - screenDiffX, y4 + mHeight - screenDiffY),
                    new Point(x1 - screenDiffX, y1 + mHeight - screenDiffY)
                };

                index += 8;

                if (empty) paths.Add(pointsPath);

            }
        }


        public override bool OnTouchEvent(MotionEvent e)
        {
            base.OnTouchEvent(e);

            // Only the initial press is hit-tested; moves and releases are consumed without
            // raising the event.
            if (e.Action != MotionEventActions.Down)
                return true;

            var found = false;

            for (var i = 0; i < paths.Count; i++)
            {
                // Coordinates are truncated to whole pixels. The loop stops at the first polygon
                // containing the point, so overlapping outlines report the lower index. Before any
                // outline is stored, paths is empty and a press reports -1.
                if (Utils.checkPointInPolygon(this.paths[i], (int)e.GetX(), (int)e.GetY()))
                {
                    // Trigger the event and send the path index
                    if (this.PathIndexSelected != null)
                        PathIndexSelected(this, i);

                    found = true;
                    break;
                }
            }

            // If we didn't find it, send -1
            if (!found && this.PathIndexSelected != null)
                PathIndexSelected(this, -1);

            // Returning true claims every touch event, including ones that hit no outline, so the
            // view receives the rest of each gesture.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
