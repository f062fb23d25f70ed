/*
 * Backs the block diagram and decides how blocks, comments and their links are saved and restored.
 * Blocks are written as a template BlockId plus number, simulated value and comments. On load the
 * BlockId is looked up in the ProgrammingViewModel's TemplateBlocks to rebuild a BlockModel.
 * Synced comments and simulated values are written back onto the shared template, and link port
 * ids are put back onto BlockConnectors. While IsDeserializing is true, AddNode and AddLink do
 * nothing, and every link add or remove reports the new link count through NumConnectionsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using FenriRix.Base;
using FenriRix.CustomControls;
using FenriRix.Screens;
using FenriRix.Utilities;
using RenvarelLib.Events;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;

namespace FenriRix.Models
{
    public class BlocksGraphSource : SerializableGraphSourceBase<NodeViewModelBase, BlockLinkModel>
    {
        /// <summary>
        /// Supplies the TemplateBlocks that DeserializeNode searches by BlockId.
        /// </summary>
        private ProgrammingViewModel viewModel;
        private XmlDocument serializedData;

        public bool IsDeserializing { get; set; }

        /// <summary>
        /// When true, AddNode keeps a block's existing Number instead of assigning the next free
        /// one.
        /// </summary>
        public bool UseExistingBlockNumbers { get; set; }

        /// <summary>
        /// Carries the total of Links after each successful add and after every remove call.
        /// </summary>
        public event EventHandler<int> NumConnectionsChanged;

        public BlocksGraphSource(ProgrammingViewModel viewModel)
        {
            this.viewModel = viewModel;
            IsDeserializing = false;
            UseExistingBlockNumbers = false;
        }

        public override string GetNodeUniqueId(NodeViewModelBase node)
        {
            // A null node yields an empty string; otherwise the id is the node's hash code as
            // text, and DeserializeNode uses the stored id as its CachedNodes key.
            return node == null ? string.Empty : node.GetHashCode().ToString();
        }

        public override void SerializeLink(BlockLinkModel link, SerializationInfo info)
        {
            base.SerializeLink(link, info);

            // Both ports must be set, or this throws NullReferenceException; DeserializeLink reads
            // these two keys back.
            info["SourcePortId"] = link.SourcePort.Id;
            info["TargetPortId"] = link.TargetPort.Id;
        }

        public override BlockLinkModel DeserializeLink(IConnection connection, SerializationInfo info)
        {
            // Port ids are applied only when both keys exist. Each one is set only if its
            // connector is a BlockConnector and the text parses as an int, so a bad value leaves
            // that connector's PortId unchanged. The base link is built in every case.
            if (info["SourcePortId"] != null && info["TargetPortId"] != null)
            {
                var sourceConnector = connection.SourceConnectorResult as BlockConnector;
                int sourcePortId;

                if (sourceConnector != null && int.TryParse(info["SourcePortId"].ToString(), out sourcePortId))
                {
                    sourceConnector.PortId = sourcePortId;
                }

                var targetConnector = connection.TargetConnectorResult as BlockConnector;
                int targetPortId;

                if (targetConnector != null && int.TryParse(info["TargetPortId"].ToString(), out targetPortId))
                {
                    targetConnector.PortId = targetPortId;
                }
            }

            return base.DeserializeLink(connection, info);
        }

        public override void SerializeNode(NodeViewModelBase node, SerializationInfo info)
        {
            base.SerializeNode(node, info);

            // Any node that is not a BlockModel, such as a comment, is saved only by its Content.
            var block = node as BlockModel;

            if (block != null)
            {
                info["BlockId"] = block.TemplateBlock.BlockId;
                info["Number"] = block.Number;
                info["SimulatedValue"] = block.TemplateBlock.SimulatedValue;

                // A subroutine template's synced comment is not written, so on load a
                // SyncedComment never reaches a subroutine template directly.
                if (!(block.TemplateBlock is SubroutineTemplateBlock))
                {
                    info["SyncedComment"] = block.TemplateBlock.SyncedUserComment;
                }
                
                // The per-block comment is stored only when the template's comment is not synced.
                if (!block.TemplateBlock.IsCommentSynced)
                {
                    info["UniqueComment"] = block.UserComment;
                }
            }
            else
            {
                info["Content"] = node.Content;
            }
        }

        public override NodeViewModelBase DeserializeNode(IShape shape, SerializationInfo info)
        {
            // Stays null when the shape is neither a BlockShape nor a CommentShape, or when
            // BlockId is missing, not an int, or matches no template block.
            NodeViewModelBase node = null;

            if (shape is BlockShape)
            {
                BlockModel block = null;

                if (info["BlockId"] != null)
                {
                    int blockId;

                    if (int.TryParse(info["BlockId"].ToString(), out blockId))
                    {
                        var templateBlock =
                            viewModel.TemplateBlocks.FirstOrDefault(b => b.BlockId == blockId);

                        if (templateBlock != null)
                        {
                            // A synced comment overwrites the shared template's SyncedUserComment,
                            // so it changes every block built from that template. For subroutine
                            // templates it replaces UniqueComment instead, so it applies to this
                            // block only.
                            if (info["SyncedComment"] != null)
                            {
                                if (templateBlock is SubroutineTemplateBlock)
                                {
                                    info["UniqueComment"] = info["SyncedComment"].ToString();
                                }
                                else
                                {
                                    templateBlock.SyncedUserComment = info["SyncedComment"].ToString();
                                }
                            }

                            int simulatedValue;

                            if (info["SimulatedValue"] != null && int.TryParse(info["SimulatedValue"].ToString(), out simulatedValue))
                            {
                                // The simulated value is also written to the shared template, not
                                // to the block.
                                templateBlock.SimulatedValue = simulatedValue;
                            }

                            block = new BlockModel(templateBlock);

                            // Blank or whitespace-only comments are skipped, leaving UserComment
                            // as the BlockModel constructor set it.
                            if (info["UniqueComment"] != null &&
                                !string.IsNullOrWhiteSpace(info["UniqueComment"].ToString()))
                            {
                                block.UserComment = info["UniqueComment"].ToString();
                            }

                            int number;

                            // A missing or unparsable Number leaves the number the constructor
                            // gave.
                            if (info["Number"] != null && int.TryParse(info["Number"].ToString(), out number))
                            {
                                block.Number = number;
                            }
                        }
                    }
                }

                node = block;

                // Only block nodes are cached, and when a key is already present the earlier node
                // is kept. Two saved blocks with the same stored id therefore map to the first
                // one.
                if (node != null && info[NodeUniqueIdKey] != null)
                {
                    var key = info[NodeUniqueIdKey].ToString();

                    if (!CachedNodes.ContainsKey(key))
                    {
                        CachedNodes.Add(key, node);
                    }
                }
            }
            else if (shape is CommentShape)
            {
                // Comment nodes are always created, even without saved Content.
                node = new CommentModel();

                if (info["Content"] != null)
                {
                    node.Content = info["Content"].ToString();
                }
            }

            return node;
        }

        /// <summary>
        /// Collects the ports of the given block from the legacy serialized connection data.
        /// </summary>
        private IList<IPort> GetLegacyBlockPorts(int blockId)
        {
            var blockShapes = serializedData.GetElementsByTagName("BlockShape");
            var ports = new List<IPort>();

            foreach (XmlNode blockShape in blockShapes)
            {
                int id;
                var idAttr = blockShape.Attributes?["BlockId"];

                if (idAttr != null && int.TryParse(idAttr.InnerText, out id) && id == blockId)
                {
                    var uid = blockShape.Attributes?["Id"]?.InnerText;
                    var connections = serializedData.GetElementsByTagName("BlockConnection");

                    foreach (XmlNode connection in connections)
                    {
                        int pid = 0;

                        if (connection.Attributes?["Source"]?.InnerText == uid && connection.Attributes?["SourcePortId"] != null)
                        {
                            int.TryParse(connection.Attributes?["SourcePortId"].InnerText, out pid);
                        }
                        else if (connection.Attributes?["Target"]?.InnerText == uid && connection.Attributes?["TargetPortId"] != null)
                        {
                            int.TryParse(connection.Attributes?["TargetPortId"].InnerText, out pid);
                        }

                        if (pid != 0)
                        {
                            ports.Add(FindPortById(pid));
                        }
                    }
                }
            }

            return ports;
        }

        private IPort FindPortById(int portId)
        {
            foreach (var block in viewModel.TemplateBlocks)
            {
                var port = block.Ports.FirstOrDefault(p => p.Id == portId);

                if (port != null)
                {
                    return port;
                }
            }

            return null;
        }

        public override object CreateNode(IShape shape)
        {
            if (shape is CommentShape)
            {
                // Comment shapes become CommentModel nodes placed at the shape's position; all
                // other shapes go to the base implementation.
                return new CommentModel() { Position = shape.Position };
            }

            return base.CreateNode(shape);
        }

        public override void AddNode(NodeViewModelBase node)
        {
            // Nodes already present are ignored, and so is every node while deserializing; loaded
            // nodes must therefore reach the graph another way.
            if (!InternalItems.Contains(node) && !IsDeserializing)
            {
                if (!UseExistingBlockNumbers)
                {
                    var block = node as BlockModel;

                    if (block != null)
                    {
                        // The numbers of all BlockModels already in the graph go to
                        // ListManager.GetNextNumber, and its result becomes this block's Number.
                        block.Number = ListManager.GetNextNumber(InternalItems.Where(i => i is BlockModel).Select(i => ((BlockModel)i).Number));
                    }
                }

                base.AddNode(node);
            }
        }

        public override void AddLink(BlockLinkModel link)
        {
            // Duplicate links and links added during deserialization are ignored without an event.
            // Otherwise the link gets its LiveData text, is added, and the new Links count is
            // reported.
            if (!IsDeserializing && !InternalLinks.Contains(link))
            {
                link.LiveData = "xxx.xx%";
                base.AddLink(link);
                EventHelper.FireEvent(this, NumConnectionsChanged, Links.Count());
            }
        }

        public override bool RemoveLink(BlockLinkModel link)
        {
            var ret = base.RemoveLink(link);
            // The event fires even when the base reports that nothing was removed; it then carries
            // the unchanged count.
            EventHelper.FireEvent(this, NumConnectionsChanged, Links.Count());

            return ret;
        }

        public BlockModel CreateBlockFromTemplate(TemplateBlock templateBlock, Point position)
        {
            // Only builds the block at the given position; it is not added to the graph, and its
            // Number is assigned later by AddNode.
            return new BlockModel(templateBlock) { Position = position };
        }
    }

    /// <summary>
    /// Plain data holder describing one connector: port id, name, position, port type and
    /// description.
    /// </summary>
    public class ConnectorProxy
    {
        public int PortId { get; set; }

        public string Name { get; set; }

        public Point Position { get; set; }

        public PortType Type { get; set; }

        public string Description { get; set; }
    }
}
