/*
 * Describes one display mode as five 32-bit unsigned fields, plus a list of such modes prefixed by
 * a count. Serialization writes the fields in a fixed order of width, height, orientation,
 * frequency and bits per pixel. Parsing walks the same order, advancing an offset by each field's
 * DataLength. The list writes its count from the current list size and then each mode back to
 * back. Parsing the list reads the count and then that many modes, replacing earlier contents.
 * Both types report SCREEN_RESOLUTION as their ApDataType.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
  using System.Collections.Generic;
  using System.Linq;
  using VeltaLio.Diagnostics;

  public class ScreenResolution : ApData
  {    
    private readonly UINT_32 displayWidth;
    private readonly UINT_32 displayHeight;
    private readonly UINT_32 displayOrientation;
    private readonly UINT_32 displayFrequency;
    private readonly UINT_32 displayBitsPerPixel;

    public ScreenResolution()
    {
      this.displayWidth  = new UINT_32();
      this.displayHeight = new UINT_32();
      this.displayOrientation = new UINT_32();
      this.displayFrequency  = new UINT_32();
      this.displayBitsPerPixel = new UINT_32();
    }

    public uint DisplayWidth
    {
      get => this.displayWidth.Data;
      set => this.displayWidth.Data = value;
    }

    public uint DisplayHeight
    {
      get => this.displayHeight.Data;
      set => this.displayHeight.Data = value;
    }

    public uint DisplayOrientation
    {
      get => this.displayOrientation.Data;
      set => this.displayOrientation.Data = value;
    }

    public uint DisplayFrequency
    {
      get => this.displayFrequency.Data;
      set => this.displayFrequency.Data = value;
    }
    
    public uint DisplayBitsPerPixel
    {
      get => this.displayBitsPerPixel.Data;
      set => this.displayBitsPerPixel.Data = value;
    }

    /// <summary>
    /// Field order here must match __Parse; with 4-byte fields, width sits at 0, height at 4,
    /// orientation at 8, frequency at 12 and bits per pixel at 16.
    /// </summary>
    public override byte[] Convert()
    {
      var bytes = new byte[this.displayWidth.DataLength +
                      this.displayHeight.DataLength +
                      this.displayOrientation.DataLength +
                      this.displayFrequency.DataLength +
                      this.displayBitsPerPixel.DataLength];  

      int offset = 0;
      
      this.displayWidth.Convert().CopyTo(bytes,  offset);
      offset += this.displayWidth.DataLength;
      
      this.displayHeight.Convert().CopyTo(bytes, offset);
      offset += this.displayHeight.DataLength;
      
      this.displayOrientation.Convert().CopyTo(bytes, offset);
      offset += this.displayOrientation.DataLength;
      
      this.displayFrequency.Convert().CopyTo(bytes, offset);
      offset += this.displayFrequency.DataLength;

      this.displayBitsPerPixel.Convert().CopyTo(bytes, offset);

      return bytes;
    }

    /// <summary>
    /// This is the sum of the five field lengths; SupportedResolutions uses it to step between
    /// entries, so it must equal the size Convert produces.
    /// </summary>
    public override int DataLength => this.displayWidth.DataLength +
                                      this.displayHeight.DataLength +
                                      this.displayOrientation.DataLength +
                                      this.displayFrequency.DataLength +
                                      this.displayBitsPerPixel.DataLength; 

    public override ApDataType Type => ApDataType.SCREEN_RESOLUTION;

    /// <summary>
    /// The length argument is not consulted, and reading stops after the fifth field regardless of
    /// how much data follows.
    /// </summary>
    protected override void __Parse(byte[] data, int startIndex, int length)
    {
      int offset = startIndex;
      this.displayWidth.Parse(data, offset);
      offset += this.displayWidth.DataLength;
      
      this.displayHeight.Parse(data, offset);
      offset += this.displayHeight.DataLength;
      
      this.displayOrientation.Parse(data, offset);
      offset += this.displayOrientation.DataLength;
      
      this.displayFrequency.Parse(data, offset);
      offset += this.displayFrequency.DataLength;

      this.displayBitsPerPixel.Parse(data, offset);
    }

    public override string ToString()
    {
      return string.Format("DisplayWidth: {0}, DisplayHeight: {1}, DisplayOrientation: {2}, DisplayFrequency: {3}, DisplayBitsPerPixel: {4}",
        this.DisplayWidth, this.DisplayHeight, this.DisplayOrientation, this.DisplayFrequency, this.DisplayBitsPerPixel);
    }
  }

  public class SupportedResolutions : ApData, IEnumerable<ScreenResolution>
  {     
    /// <summary>
    /// The count field holds the serialized entry count; it is set from the list only in Convert
    /// and overwritten in __Parse, so Add does not update it.
    /// </summary>
    private readonly INT_32 count;
    private readonly List<ScreenResolution> resolutions;

    public SupportedResolutions()
    {
      this.count = new INT_32();
      this.resolutions = new List<ScreenResolution>();
    }

    /// <summary>
    /// Reports the list size, not the count field.
    /// </summary>
    public int Count => this.resolutions.Count;

    public void Add(ScreenResolution screenResolution)
    {
      this.resolutions.Add(screenResolution);
    }

    public override ApDataType Type => ApDataType.SCREEN_RESOLUTION;

    /// <summary>
    /// The count prefix plus each entry's length; an empty list gives just the prefix length.
    /// </summary>
    public override int DataLength => count.DataLength + resolutions.Sum(a => a.DataLength);

    public override byte[] Convert()
    {
      // The prefix is synchronized with the list before sizing and writing, so three entries write
      // 3 followed by three resolution blocks.
      this.count.Data = this.resolutions.Count;
      
      byte[] bytes = new byte[DataLength];
      int offset = 0;
       
      System.Buffer.BlockCopy(this.count.Convert(), 0, bytes, offset, this.count.DataLength);
      offset += this.count.DataLength;
      
      foreach (var t in this.resolutions)
      {
        System.Buffer.BlockCopy(t.Convert(), 0, bytes, offset, t.DataLength);
        offset += t.DataLength;
      }

      return bytes;
    }
    
    protected override void __Parse(byte[] data, int startIndex, int length)
    {
      // Clearing first means parsing replaces entries added earlier rather than appending to them.
      this.resolutions.Clear();
      int offset = startIndex;
      
      this.count.Parse(data, offset);
      offset += this.count.DataLength;
      
      // A count of zero or less leaves the list empty; otherwise exactly that many entries are
      // read, each starting where the previous one ended.
      for (int i = 0; i < this.count.Data; i++)
      {
        var a = new ScreenResolution();
        a.Parse(data, offset);
        offset += a.DataLength;
        this.resolutions.Add(a);
      }
    }

    public override string ToString()
    {
      // Entries are joined with commas using ScreenResolution.ToString.
      return string.Format("Count: {0} [ {1} ]", this.Count, string.Join(",", this.resolutions));
    }

    public IEnumerator<ScreenResolution> GetEnumerator()
    {
      return this.resolutions.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }
  }
}
