/*
 * Plain record of an integer Id, an index and a byte payload.
 */
using LiteDB;

namespace PQA_PC
{
    public class DbData
    {
        public int Id { get; set; }
        public int Idx { get; set; }
        public byte[] Data { get; set; }
    }
}
