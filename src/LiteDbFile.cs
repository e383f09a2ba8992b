using System.IO;
using LiteDB;

namespace PQA_PC
{
    /// <summary>
    /// A record database opened for writing on one stream per file (data and its -log file).
    /// LiteDB 5.0.21 otherwise reads its log back through a second stream, and under Mono that stream
    /// misses pages still held in the writer's buffer once the log passes 1000 pages.
    /// </summary>
    public class LiteDbFile : LiteDatabase
    {
        private readonly Stream _data;
        private readonly FileStream _log;

        private LiteDbFile(Stream data, FileStream log) : base(data, null, log)
        {
            _data = data;
            _log = log;
        }

        public static LiteDbFile Open(string path)
        {
            string log = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "-log" + Path.GetExtension(path));
            return new LiteDbFile(OpenStream(path), OpenStream(log));
        }

        private static FileStream OpenStream(string path) => new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing) return;
            _data.Dispose();
            _log.Dispose();
            // Like LiteDB's own file mode, leave no empty log file behind.
            if (new FileInfo(_log.Name).Length == 0) File.Delete(_log.Name);
        }
    }
}
