// Stand-in for NAudio's Mp3FileReader: that class ships only in the NAudio meta package,
// which cannot be restored here (it needs NAudio.WinForms). It hands on to NAudio.Core's
// Mp3FileReaderBase with NAudio.WinMM's ACM decoder, i.e. Windows' MP3 codec.
namespace NAudio.Wave
{
    /// <summary>
    /// Only the file-name constructor exists here; NAudio's Mp3FileReader also takes a Stream.
    /// </summary>
    public class Mp3FileReader : Mp3FileReaderBase
    {
        public Mp3FileReader(string mp3FileName)
            : base(mp3FileName, mp3Format => new AcmMp3FrameDecompressor(mp3Format))
        {
        }
    }
}
