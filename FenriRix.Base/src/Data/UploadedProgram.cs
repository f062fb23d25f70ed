/*
 * Collects the groups, inter-group connections and compilation errors that make up an uploaded
 * program.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenriRix.Base.Data
{
    public class UploadedProgram
    {
        public UploadedProgram()
        {
            Groups = new List<UploadedGroup>();
            Errors = new List<CompilationError>();
            Connections = new List<UploadedConnection>();
        }

        /// <summary>
        /// Groups and errors must not be null because ToList is called on them directly;
        /// Connections always starts empty here.
        /// </summary>
        public UploadedProgram(IEnumerable<UploadedGroup> groups, IEnumerable<CompilationError> errors)
        {
            Groups = groups.ToList();
            Errors = errors.ToList();
            Connections = new List<UploadedConnection>();
        }

        public List<UploadedGroup> Groups { get; set; }

        public List<UploadedConnection> Connections { get; set; }

        public List<CompilationError> Errors { get; set; }
    }
}
