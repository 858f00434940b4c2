/*
 * Keeps its own grayscale copy of a bitmap and runs AForge measurements and morphology on it,
 * optionally limited to a rectangular region of interest. The constructor clones the input,
 * normalizes its pixel format and converts it to grayscale through ApplyFilter, which swaps in the
 * filtered bitmap and disposes the old one. Width and height are cached after that conversion and
 * are used to clip any rectangle assigned through SetROI. AvgImg, Erode and Dilate then read or
 * change the held image, restricted to the ROI once one has been set, and FreeResources disposes
 * the image.
 */
using System;
using System.Drawing;


using AForge;
using AForge.Math;
using AForge.Math.Geometry;
using AForge.Imaging;
using AForge.Imaging.Filters;

namespace Synevel.WorkForm
{
    sealed class ImgProc
    {
        /// <summary>
        /// ROI for process
        /// </summary>
        private Rectangle rcRoi;
        private bool bRoi;

        Bitmap image;
        int width, height;


        #region Public

        /// <summary>
        /// Init
        /// </summary>
        public ImgProc(Bitmap img)
        {
            // Cloning means the caller's bitmap is never changed or disposed by this class.
            image = (Bitmap)img.Clone();

            // Passed by ref so that a reformatted bitmap can replace the field before any filter
            // runs.
            AForge.Imaging.Image.FormatImage(ref image);

            // convert to grayscale image
            if (!AForge.Imaging.Image.IsGrayscale(Image))
                // apply filter
                ApplyFilter(new GrayscaleBT709());
            // Cached only after the grayscale conversion, so later ROI clipping uses the final
            // image size.
            width = image.Width;
            height = image.Height;

            // Until SetROI is assigned, every operation covers the whole image.
            bRoi = false;
        }

        /// <summary>
        /// Free all resources
        /// </summary>
        public void FreeResources()
        {
            if (image != null) image.Dispose();
        }

        /// <summary>
        /// Return image
        /// </summary>
        public Bitmap Image
        {
            get { return image; }
        }

        /// <summary>
        /// Define ROI
        /// </summary>
        public Rectangle SetROI
        {
            get { return rcRoi; }
            set
            {
               
                
                    this.bRoi = true;
                    rcRoi = value;
                // A rectangle reaching past any image edge is clipped to the image, and the ROI
                // stays enabled either way.
                if (rcRoi.X < 0 || rcRoi.Y < 0 || rcRoi.X + rcRoi.Width > width || rcRoi.Y + rcRoi.Height > height)
                {
                    // Example: on a 100x100 image, (-10, 5, 50, 50) becomes (0, 5, 40, 50); a
                    // rectangle lying wholly outside becomes empty.
                    rcRoi.Intersect(new Rectangle(0, 0, width, height));
                }
                
            }
        }

        /// <summary>
        /// Get the width of the image
        /// </summary>
        public int ImageWidth { get { return width; } }
        /// <summary>
        /// Get the height of the image
        /// </summary>
        public int ImageHeight { get { return height; } }


        /// <summary>
        /// Avg de l image
        /// </summary>
        public double AvgImg 
        {
            get
            {
                Bitmap imgTemp = null;

                ImageStatistics statistics=null;
                
                if (!this.bRoi)
                {
                    statistics = new ImageStatistics(this.image);
                }
                else
                {
                    // Cropping to a temporary bitmap makes the statistics cover only the ROI
                    // pixels; the copy is disposed once the mean is read.
                    Crop filterCrop = new Crop(rcRoi);
                    imgTemp = filterCrop.Apply(image);    
                    statistics = new ImageStatistics(imgTemp);
                }

                // Gray statistics are read because the constructor guarantees a grayscale image.
                double AvgImg = statistics.Gray.Mean;

                if (imgTemp != null) imgTemp.Dispose();

                return AvgImg;
            }
        }
        

        public void Erode(int nb)
        {

            Erosion filter = new Erosion();
            // Runs nb passes, each eroding the current result further; zero or a negative count
            // leaves the image unchanged.
            for (int i = 0; i < nb; i++)
            {
                if (this.bRoi)
                {
                    // Pixels outside the ROI are left as they are.
                    filter.ApplyInPlace(this.image, rcRoi);
                }
                else
                {
                    filter.ApplyInPlace(this.image);
                }
            
            }
        }

        public void Dilate(int nb)
        {

            // Same pass loop and ROI handling as Erode, with dilation.
            Dilatation filter = new Dilatation();
            for (int i = 0; i < nb; i++)
            {
                if (this.bRoi)
                {
                    filter.ApplyInPlace(this.image, rcRoi);
                }
                else
                {
                    filter.ApplyInPlace(this.image);
                }

            }
        }
        #endregion


        private void ApplyFilter(IFilter filter)
        {
            // The old image is disposed only after the filter has produced a new one, so a failed
            // Apply leaves the field holding the previous bitmap.
            try
            {
                // apply the filter
                Bitmap tmpImage = filter.Apply(image);
                // dispose previously allocated image
                if (image != null)
                    image.Dispose();
                // get new image
                image = tmpImage;
            }
            catch (Exception)
            {
                throw new ApplicationException("Selected filter can not be applied to the image");
            }
        }
    }
}
