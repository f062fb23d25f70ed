/*
 * A template block that hands its ports to TemplateBlock and also keeps the SubroutinePage passed
 * in with them.
 */
using System.Collections.Generic;
using FenriRix.Base;
using FenriRix.Models;

namespace FenriRix.CustomControls
{
    public class SubroutineTemplateBlock : TemplateBlock
    {
        public SubroutinePage SubroutinePage { get; set; }

        public SubroutineTemplateBlock(IEnumerable<IPort> ports, SubroutinePage page) : base(ports)
        {
            SubroutinePage = page;
        }
    }
}
