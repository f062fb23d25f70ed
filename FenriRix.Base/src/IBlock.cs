/*
 * A block as the editor and engines use it, adding to IBaseBlock's Id and Number its tab
 * placement, text, colour, image, position, ports, parameter ids and drive flags.
 */
using FenriRix.Base.Data;
using System.Collections.Generic;
using System.Windows;

namespace FenriRix.Base
{
    /// <summary>
    /// This interface defines a Block.
    /// </summary>
    public interface IBlock : IBaseBlock
    {
        int BlockTabId { get; }
        int BlockSubTabId { get; }
        int BlockOrder { get; }
        string DisplayName { get; }
        string Description { get; }
        string DetailedDescription { get; }
        bool UseOnce { get; }
        string GraphicOneTextLineOne { get; }
        string GraphicOneTextLineTwo { get; }
        string HexColor { get; }
        /// <summary>
        /// Ports is the only member here with a setter, so a block's port list can be replaced
        /// after the block exists.
        /// </summary>
        IEnumerable<IPort> Ports { get; set; }
        IEnumerable<string> ParameterIds { get; }
        IEnumerable<IBitParameter> BitParameters { get; }
        Dictionary<string, int> HiddenParameterIdsAndValues { get;}
        Dictionary<string, int> AnalogOutputParameterIdsAndValues { get; }
        byte[] Image { get; }
        Point Position { get; }
        bool IsCommentSynced { get; }
        /// <summary>
        /// Nullable, so a block need not belong to a pair group.
        /// </summary>
        int? BlockPairGroupId { get; }
        bool RequiresProMode { get; }
        string HelpFileLink { get; }
        bool SimulatedInputEnabled { get; }
    }
}
