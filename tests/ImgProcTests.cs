/*
 * Checks ImgProc through its public members on small synthetic bitmaps. Colour input must open as
 * BT.709 gray, a region must be clipped to the image, and the mean must follow the region. Erosion
 * and dilation must repeat once per count and stay inside the region, and FreeResources must
 * dispose only the working image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Xunit;

namespace Synevel.WorkForm;

public class ImgProcTests
{
    // A black 30x30 image with white rectangles, and an image's gray levels as text.
    static Bitmap Squares(params Rectangle[] white)
    {
        Bitmap image = new Bitmap(30, 30, PixelFormat.Format24bppRgb);
        for (int i = 0; i < 900; i++)
            image.SetPixel(i % 30, i / 30, white.Any(r => r.Contains(i % 30, i / 30)) ? Color.White : Color.Black);
        return image;
    }

    /// <summary>
    /// Lists the red level of all 900 pixels in row order, so two images compare equal exactly when
    /// every gray level matches.
    /// </summary>
    static string Levels(Bitmap image) => string.Join(",", Enumerable.Range(0, 900).Select(i => image.GetPixel(i % 30, i / 30).R));

    [Theory]
    [InlineData(PixelFormat.Format24bppRgb)]
    [InlineData(PixelFormat.Format32bppArgb)]
    public void OpensColourAsBT709GrayThatReopensUnchanged(PixelFormat format)
    {
        Bitmap colour = new Bitmap(3, 2, format);
        colour.SetPixel(0, 0, Color.Red);
        colour.SetPixel(1, 0, Color.Lime);
        colour.SetPixel(2, 0, Color.Blue);
        ImgProc proc = new ImgProc(new ImgProc(colour).Image);
        // The expected levels are the BT.709 weights times 255, rounded: red 0.2126·255 = 54.2
        // gives 54, lime 182.4 gives 182, and blue 18.4 gives 18. Opening the result a second time
        // must leave it unchanged.
        Assert.Equal(new[] { 54, 182, 18, 3, 2 }, new[] { proc.Image.GetPixel(0, 0).R, proc.Image.GetPixel(1, 0).R,
            proc.Image.GetPixel(2, 0).R, proc.ImageWidth, proc.ImageHeight });
    }

    [Fact]
    public void RoiInsideIsKeptAndOnePastAnyEdgeIsClipped()
    {
        ImgProc proc = new ImgProc(Squares());
        // The first region lies fully inside the image; each of the others sticks out by exactly
        // one pixel past one edge.
        foreach (Rectangle roi in new[] { new Rectangle(25, 25, 5, 5), new Rectangle(-1, 0, 5, 5), new Rectangle(0, -1, 5, 5), new Rectangle(26, 0, 5, 5), new Rectangle(0, 26, 5, 5) })
        {
            proc.SetROI = roi;
            Assert.Equal(Rectangle.Intersect(roi, new Rectangle(0, 0, 30, 30)), proc.SetROI);
        }
    }

    [Fact]
    public void AvgImgCoversTheWholeImageOrTheRoiAlone()
    {
        ImgProc proc = new ImgProc(Squares(new Rectangle(0, 0, 15, 6)));
        // 90 of the 900 pixels are white, so the mean is 90·255/900 = 25.5; in the 15x12 region it
        // is 90·255/180 = 127.5.
        Assert.Equal(25.5, proc.AvgImg, 6);
        proc.SetROI = new Rectangle(0, 0, 15, 12);
        Assert.Equal(127.5, proc.AvgImg, 6);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ErodeOrDilateRepeatsOverTheImageOrInsideTheRoiAlone(bool erode)
    {
        Rectangle[] big = { new Rectangle(4, 8, 6, 6), new Rectangle(20, 8, 6, 6) };
        // Each 6x6 square shrinks by one pixel per side on every pass, so two erosions give 6 → 4
        // → 2 and two dilations give 2 → 6. Counts 0 and −1 must then change nothing.
        Rectangle[] small = Array.ConvertAll(big, r => Rectangle.Inflate(r, -2, -2)), before = erode ? big : small, after = erode ? small : big;
        ImgProc whole = new ImgProc(Squares(before)), roi = new ImgProc(Squares(before));
        roi.SetROI = new Rectangle(0, 0, 15, 30);
        foreach (ImgProc proc in new[] { whole, roi })
            foreach (int nb in new[] { 2, 0, -1 })
                if (erode) proc.Erode(nb); else proc.Dilate(nb);
        Assert.Equal(Levels(Squares(after)), Levels(whole.Image));
        // The region spans x 0–14 and so covers only the first square at x 4–9; the square at x
        // 20–25 must stay as it was.
        Assert.Equal(Levels(Squares(after[0], before[1])), Levels(roi.Image));
    }

    [Fact]
    public void FreeResourcesDisposesTheWorkingImageOnly()
    {
        Bitmap colour = Squares(new Rectangle(0, 0, 1, 1));
        ImgProc proc = new ImgProc(colour);
        proc.FreeResources();
        // Reading Width from a disposed Bitmap throws ArgumentException, which shows the working
        // image was released.
        Assert.Throws<ArgumentException>(() => proc.Image.Width);
        Assert.Equal(Color.White.ToArgb(), colour.GetPixel(0, 0).ToArgb());
    }
}
