/*
 * Loads an image file with Win2D, redraws it onto a new render target turned by a multiple of 90
 * degrees and optionally mirrored, paints annotation strokes over it, and saves the result as PNG.
 * SaveTransformedAsync sizes the target, sets the drawing session's transform from
 * BuildImageTransform, and then draws the bitmap and the annotations under that one transform.
 * Annotation points therefore stay in source-pixel space: ToSourcePoint clamps each normalized
 * point to 0..1 and scales it by the source size, and the transform turns and flips them together
 * with the image.
 */
using Microsoft.Graphics.Canvas;
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Threading.Tasks;
using Windows.Foundation;

namespace DraviNia.Services;

public static class EditedImageRenderService
{
    public static async Task SaveTransformedAsync(
        string sourcePath,
        string destinationPath,
        double rotation,
        bool flipHorizontal,
        bool flipVertical,
        IReadOnlyList<EditedImageAnnotation>? annotations = null)
    {
        // A blank or missing source path fails with FileNotFoundException before any device or
        // output work starts.
        if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
        {
            throw new FileNotFoundException("图片文件不存在。", sourcePath);
        }

        // A bare file name gives an empty directory, so nothing is created and the file lands in
        // the working directory.
        var directory = Path.GetDirectoryName(destinationPath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Any angle becomes 0, 90, 180 or 270 here, for example -90 becomes 270.
        var normalizedRotation = NormalizeRotation(rotation);
        var device = CanvasDevice.GetSharedDevice();
        using var sourceBitmap = await CanvasBitmap.LoadAsync(device, sourcePath);
        var sourceWidth = (float)sourceBitmap.Size.Width;
        var sourceHeight = (float)sourceBitmap.Size.Height;
        // Only quarter turns swap the axes: a 400x300 source gives a 300x400 target at 90 or 270
        // and stays 400x300 at 180.
        var swapAxes = normalizedRotation == 90 || normalizedRotation == 270;
        var targetWidth = swapAxes ? sourceHeight : sourceWidth;
        var targetHeight = swapAxes ? sourceWidth : sourceHeight;

        // Sizes come from the bitmap's Size, so reusing its DPI keeps the output at the source's
        // pixel dimensions.
        using var targetBitmap = new CanvasRenderTarget(device, targetWidth, targetHeight, sourceBitmap.Dpi);
        using (var drawSession = targetBitmap.CreateDrawingSession())
        {
            drawSession.Clear(Microsoft.UI.Colors.Transparent);
            drawSession.Transform = BuildImageTransform(
                sourceWidth,
                sourceHeight,
                targetWidth,
                targetHeight,
                normalizedRotation,
                flipHorizontal,
                flipVertical);
            drawSession.DrawImage(sourceBitmap);
            // The transform set above is still active, so the strokes turn and flip exactly like
            // the image beneath them.
            DrawAnnotations(drawSession, sourceWidth, sourceHeight, annotations);
        }

        // The output is always encoded as PNG, whatever extension the destination path has.
        await targetBitmap.SaveAsync(destinationPath, CanvasBitmapFileFormat.Png);
    }

    /// <summary>
    /// 批注绘制在图片上层，按类型分别绘制。
    /// </summary>
    private static void DrawAnnotations(
        CanvasDrawingSession session,
        float sourceWidth,
        float sourceHeight,
        IReadOnlyList<EditedImageAnnotation>? annotations)
    {
        if (annotations == null || annotations.Count == 0)
        {
            return;
        }

        foreach (var annotation in annotations)
        {
            // Skipping annotations with fewer than two points also guarantees that Points[0] and
            // Points[^1] exist in the rectangle and arrow drawers.
            if (annotation.Points.Count < 2)
            {
                continue;
            }

            // Thickness is floored at one pixel, so zero or negative values still draw a visible
            // stroke.
            var thickness = Math.Max(1f, (float)annotation.Thickness);
            // Kinds without a case here are ignored without any error.
            switch (annotation.Kind)
            {
                case EditedImageAnnotationKind.Doodle:
                    DrawDoodle(session, sourceWidth, sourceHeight, annotation, thickness);
                    break;
                case EditedImageAnnotationKind.Rectangle:
                    DrawRectangle(session, sourceWidth, sourceHeight, annotation, thickness);
                    break;
                case EditedImageAnnotationKind.Arrow:
                    DrawArrow(session, sourceWidth, sourceHeight, annotation, thickness);
                    break;
            }
        }
    }

    /// <summary>
    /// 涂抹按序连接落点；Point 已是 0~1 归一化坐标，乘以原图宽高还原为像素。
    /// </summary>
    private static void DrawDoodle(
        CanvasDrawingSession session,
        float sourceWidth,
        float sourceHeight,
        EditedImageAnnotation annotation,
        float thickness)
    {
        for (var index = 1; index < annotation.Points.Count; index++)
        {
            session.DrawLine(
                ToSourcePoint(annotation.Points[index - 1], sourceWidth, sourceHeight),
                ToSourcePoint(annotation.Points[index], sourceWidth, sourceHeight),
                annotation.Color,
                thickness);
        }
    }

    private static void DrawRectangle(
        CanvasDrawingSession session,
        float sourceWidth,
        float sourceHeight,
        EditedImageAnnotation annotation,
        float thickness)
    {
        // Only the first and last points matter, and the min and absolute-difference steps let the
        // drag run in any direction.
        var start = ToSourcePoint(annotation.Points[0], sourceWidth, sourceHeight);
        var end = ToSourcePoint(annotation.Points[^1], sourceWidth, sourceHeight);
        var x = Math.Min(start.X, end.X);
        var y = Math.Min(start.Y, end.Y);
        var width = Math.Abs(start.X - end.X);
        var height = Math.Abs(start.Y - end.Y);
        // A rectangle less than one pixel wide or tall is dropped instead of being drawn as a dot
        // or a line.
        if (width < 1f || height < 1f)
        {
            return;
        }

        session.DrawRectangle(x, y, width, height, annotation.Color, thickness);
    }

    /// <summary>
    /// 箭头头部按笔画宽度等比缩放，避免粗线条下箭头过小。
    /// </summary>
    private static void DrawArrow(
        CanvasDrawingSession session,
        float sourceWidth,
        float sourceHeight,
        EditedImageAnnotation annotation,
        float thickness)
    {
        var start = ToSourcePoint(annotation.Points[0], sourceWidth, sourceHeight);
        var end = ToSourcePoint(annotation.Points[^1], sourceWidth, sourceHeight);
        session.DrawLine(start, end, annotation.Color, thickness);

        var angle = Math.Atan2(end.Y - start.Y, end.X - start.X);
        // Each barb is at least 16 pixels long and grows with the stroke, so thickness 4 gives 20;
        // both barbs sit pi/7 (about 25.7 degrees) either side of the shaft, pointing back from
        // the tip.
        var headLength = Math.Max(16f, thickness * 5f);
        var headAngle = Math.PI / 7d;
        var leftHead = new Vector2(
            end.X - headLength * (float)Math.Cos(angle - headAngle),
            end.Y - headLength * (float)Math.Sin(angle - headAngle));
        var rightHead = new Vector2(
            end.X - headLength * (float)Math.Cos(angle + headAngle),
            end.Y - headLength * (float)Math.Sin(angle + headAngle));
        session.DrawLine(end, leftHead, annotation.Color, thickness);
        session.DrawLine(end, rightHead, annotation.Color, thickness);
    }

    private static Vector2 ToSourcePoint(Point normalizedPoint, float sourceWidth, float sourceHeight)
    {
        return new Vector2(
            (float)Math.Clamp(normalizedPoint.X, 0d, 1d) * sourceWidth,
            (float)Math.Clamp(normalizedPoint.Y, 0d, 1d) * sourceHeight);
    }

    private static int NormalizeRotation(double rotation)
    {
        // Math.Round uses banker's rounding on ties, so 45 becomes 0 and 135 becomes 180; -450
        // gives -450 % 360 = -90, which the next line turns into 270.
        var normalized = ((int)Math.Round(rotation / 90d) * 90) % 360;
        return normalized < 0 ? normalized + 360 : normalized;
    }

    private static Matrix3x2 BuildImageTransform(
        float sourceWidth,
        float sourceHeight,
        float targetWidth,
        float targetHeight,
        int rotation,
        bool flipHorizontal,
        bool flipVertical)
    {
        // The steps run left to right: move the source center to the origin, mirror, rotate, then
        // move to the target center. For a 400x300 image at 90, the corner (0,0) goes to
        // (-200,-150), then (150,-200), then (300,0), the top-right of the 300x400 target, so the
        // turn is clockwise on screen.
        var toCenter = Matrix3x2.CreateTranslation(-sourceWidth / 2f, -sourceHeight / 2f);
        var mirror = Matrix3x2.CreateScale(flipHorizontal ? -1f : 1f, flipVertical ? -1f : 1f);
        var rotate = Matrix3x2.CreateRotation((float)(rotation * Math.PI / 180d));
        var toRenderCenter = Matrix3x2.CreateTranslation(targetWidth / 2f, targetHeight / 2f);

        return toCenter * mirror * rotate * toRenderCenter;
    }
}
