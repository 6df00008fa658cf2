/*
 * Holds the values kept for one image file: the int values Height, TL, TR, CentreAVG, BL and BR;
 * two double deltas; a crop colour; the name, path, size and creation time; and two 64-bit hashes,
 * SimHash as a signed long and PHash as an unsigned one.
 */
using SkiaSharp;
using System;

namespace DCAndroidPort.Models
{
    class ImageData
    {
        public int Height { get; set; }
        public int TL { get; set; }
        public int TR { get; set; }
        public int CentreAVG { get; set; }
        public int BL { get; set; }
        public int BR { get; set; }
		public double ArchSpiroDelta { get; set; }
		public double CentreDelta { get; set; }
		public SKColor CropColor { get; set; }
		public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set;}
        public DateTimeOffset CreatedStampDate { get; set; }
		public long SimHash { get; set; }
		public UInt64 PHash { get; set; }
	}
}
