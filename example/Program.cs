/*
 * Command-line driver that loads IN and sets an X Y W H region when all eight arguments are given.
 * It prints size, region and mean, erodes then dilates by the given counts, saves to OUT and frees
 * the working image.
 */
using System;
using System.Drawing;

namespace Synevel.WorkForm;

static class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.WriteLine("usage: IN OUT ERODE DILATE [X Y W H]");
            return;
        }
        ImgProc proc = new ImgProc(new Bitmap(args[0]));
        // With five to seven arguments the extra values are ignored and no region is set.
        if (args.Length == 8)
            proc.SetROI = new Rectangle(int.Parse(args[4]), int.Parse(args[5]), int.Parse(args[6]), int.Parse(args[7]));
        Console.WriteLine("size {0}x{1}, ROI {2}, mean {3:F2}", proc.ImageWidth, proc.ImageHeight, proc.SetROI, proc.AvgImg);
        proc.Erode(int.Parse(args[2]));
        proc.Dilate(int.Parse(args[3]));
        Console.WriteLine("after erosion and dilation: mean {0:F2}", proc.AvgImg);
        proc.Image.Save(args[1]);
        proc.FreeResources();
    }
}
