/*
 * Wraps a list of worker strings under the lowercase key workers.
 */
using System;
using System.Collections.Generic;

namespace CALTANOR.Entities.ValueObjects
{
    public class WorkersToDelete
    {
        public List<String> workers { get; set; }
    }
}
