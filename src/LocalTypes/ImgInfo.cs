namespace Rail_Track_Viewer.LocalTypes
{
  /// <summary>
  /// One record of the CSV file: the columns it reads and the full path of its photo.
  /// </summary>
  public class ImgInfo
  {
    public string Dm { get; set; }

    public string QmpId { get; set; }

    public string Img { get; set; }

    public string Line { get; set; }

    public string Track { get; set; }

    public string Kilometer { get; set; }

    public string Latitude { get; set; }

    public string Longitude { get; set; }

    public string Path { get; set; }
  }
}
