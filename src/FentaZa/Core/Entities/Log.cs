/*
 * One stored log entry; LogService fills only Message, and Synced marks entries already uploaded,
 * so GetLogs skips them.
 */
using System;

namespace FentaZa.Core.Entities
{
    public class Log
    {
        public long Id { get; set; }
        public string Message { get; set; }
        public bool Synced { get; set; }
        public DateTime Created { get; set; }
        public Guid SessionId { get; set; }
        public Guid DeviceId { get; set; }
        public string Endpoint { get; set; }
        public int Level  { get; set; }
    }
}
