/*
 * Rebuilds one page of a legacy project from its archived file. LoadPage opens the file, reads the
 * page's top-level objects through MfcArchiveReader, turns blocks and text blocks into graph
 * nodes, and sets links aside. Blocks are matched to template blocks by database id, by a
 * LegacyFileManager search, or by a subroutine name mapping, and each model is recorded under its
 * archived unique id. Links are resolved only after every object has been read, because both ends
 * must already be in that map. Every change to page.GraphSource goes through the application
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;
using RenvarelLib.Threading;
using FenriRix.Base;
using FenriRix.CustomControls;
using FenriRix.Models;
using FenriRix.Utilities.LegacyFileFormat.DwezClasses;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace FenriRix.Utilities.LegacyFileFormat
{
    public class LegacyPageReader
    {
        /// <summary>
        /// Starts as the system default code page. LoadPage may switch it to whichever code page
        /// made the file name resolve, and archive strings are then decoded with it.
        /// </summary>
        private Encoding encoding = Encoding.Default;
        /// <summary>
        /// Archive coordinates are divided by these factors to get graph positions.
        /// </summary>
        private const double X_SCALE = 3.5;
        private const double Y_SCALE = 3.5;
        private MfcArchiveReader reader;
        private ProjectData projectData;

        private string pageName;

        private PageBase page;

        private SynchronizedObservableCollection<TemplateBlock> templateBlocks;

        private List<Encoding> encodingTypes;
        private int sizeX;
        private int sizeY;
        /// <summary>
        /// Maps a block name to a template block id. It is consulted when the archived database id
        /// has no direct template match, and it may be null.
        /// </summary>
        private readonly Dictionary<string, int> subMappings;

        public LegacyPageReader(ProjectData projectData, string pageName, PageBase page, SynchronizedObservableCollection<TemplateBlock> templateBlocks, Dictionary<string, int> subMappings)
        {
            this.projectData = projectData;
            this.pageName = pageName;
            this.page = page;
            this.templateBlocks = templateBlocks;
            this.subMappings = subMappings;
            encodingTypes = new List<Encoding>
            {
                Encoding.GetEncoding(932), // Japanese-Shift JIS
                Encoding.GetEncoding(1252) // English
            };
        }

        public void LoadPage()
        {
            string path = Path.Combine(projectData.ProjectInfo.Directory, pageName);

            // The name's bytes in the current encoding are reinterpreted under each other code
            // page in turn. The first candidate that exists wins, and its encoding is kept for the
            // archive. If none exists, path and pageName keep the last candidate, and the
            // FileStream below throws FileNotFoundException.
            if (!File.Exists(path))
            {
                byte[] bytes = encoding.GetBytes(pageName);
                foreach (var e in encodingTypes.Where(e => !e.WindowsCodePage.Equals(encoding.WindowsCodePage)))
                {
                    pageName = e.GetString(bytes);
                    path = Path.Combine(projectData.ProjectInfo.Directory, pageName);
                    if (File.Exists(path))
                    {
                        encoding = e;
                        break;
                    }
                }
            }
            
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                reader = new MfcArchiveReader(fileStream, encoding);

                // Uses the possibly re-decoded pageName, without its extension.
                page.Name = Path.GetFileNameWithoutExtension(pageName);

                // Two 32-bit values head the file, before the object count.
                reader.Read(out sizeX);

                reader.Read(out sizeY);

                // Maps archived uniqueId to the created model; link resolution below looks up both
                // ends here.
                Dictionary<int,BlockModel> blocks = new Dictionary<int, BlockModel>();
            
                // Links are held back until every block has its model.
                List<CYLink> links = new List<CYLink>();

                uint count = reader.ReadCount();

                for (int i = 0; i < count; i++)
                {
                    MfcObject mfcObject = reader.ReadObject();
                    if (mfcObject == null)
                    {
                        i -= 2;
                        continue;
                    }

                    if (mfcObject is CYBlock)
                    {
                        CYBlock block = (CYBlock)mfcObject;

                        #region subroutine end
                        // On a subroutine page the end block already exists as the block whose
                        // template BlockTabId is negative. It is moved and labeled instead of
                        // created, and it is not added to the graph again.
                        if (block is CYSubroutineEndBlock && page is SubroutinePage)
                        {
                            BlockModel endBlockModel = page.GetAllBlocks().FirstOrDefault(b => b.TemplateBlock.BlockTabId < 0);

                            // Same centre calculation as for regular blocks below.
                            double x = (block.Size.Right + block.Size.Left) / 2.0;
                            double y = Math.Abs((block.Size.Top + block.Size.Bottom) / 2.0);

                            endBlockModel.Position = new Point(x / X_SCALE, y / Y_SCALE);

                            endBlockModel.UserComment = block.GetLabel();

                            // Registered so that links to the end block resolve.
                            blocks.Add(block.uniqueId, endBlockModel);
                            
                            continue;
                        }
                        #endregion

                        // Lookup order: direct database id first. If that fails, a positive id
                        // whose name has no mapping goes through LegacyFileManager.SearchForBlock;
                        // otherwise the subMappings entry for the block name is used.
                        TemplateBlock templateBlock = templateBlocks.FirstOrDefault(t => t.BlockId == block.blockDbId);
                        if (templateBlock == null)
                        {
                            if (block.blockDbId > 0 && (subMappings == null || !subMappings.ContainsKey(block?.blockName)))
                            {
                                int templateBlockId = LegacyFileManager.SearchForBlock(block.blockDbId);
                                templateBlock = templateBlocks.FirstOrDefault(t => t.BlockId == templateBlockId);
                            }
                            else if (block?.blockName != null && subMappings != null && subMappings.ContainsKey(block.blockName))
                            {
                                var id = subMappings[block.blockName];
                                templateBlock = templateBlocks.FirstOrDefault(t => t.BlockId == id);
                            }
                        }
                  
                        // Blocks with no template are skipped. Because they never enter blocks,
                        // any link that touches them is dropped later.
                        if (templateBlock != null)
                        {
                            BlockModel newBlock = new BlockModel(templateBlock);

                            // The position is the rectangle centre scaled down by 3.5, with y made
                            // positive. For example, Left 100, Right 200, Top -50 and Bottom -150
                            // give (150/3.5, 100/3.5), about (42.9, 28.6).
                            double x = (block.Size.Right + block.Size.Left) / 2.0;
                            double y = Math.Abs((block.Size.Top + block.Size.Bottom) / 2.0);

                            newBlock.Position = new Point(x / X_SCALE, y / Y_SCALE);

                            newBlock.UserComment = block.GetLabel();

                            // Dictionary.Add throws ArgumentException if two blocks share a
                            // uniqueId.
                            blocks.Add(block.uniqueId, newBlock);

                            // Invoke runs AddNode on the dispatcher thread and waits for it, so
                            // the node exists before any link is added.
                            Application.Current.Dispatcher.Invoke((() => page.GraphSource.AddNode(newBlock)));
                        }
                    }
                    else if (mfcObject is CYLink)
                    {
                        links.Add((CYLink)mfcObject);
                    }
                    else if (mfcObject is CYTextBlock)
                    {
                        CYTextBlock text = mfcObject as CYTextBlock;
                        // Same scaled centre as for blocks; taking the absolute value before
                        // halving gives the same result.
                        double x = (text.Size.Right + text.Size.Left) / 2.0 / X_SCALE;
                        double y = Math.Abs(text.Size.Bottom + text.Size.Top) / 2.0 / Y_SCALE;

                        // Text blocks become comment nodes holding the text. They never enter
                        // blocks, so links cannot attach to them.
                        Application.Current.Dispatcher.Invoke((() => page.GraphSource.AddNode(new CommentModel{Position = new Point(x,y), Content = text.TextString})));
                    }
                }

                foreach (CYLink link in links)
                {
                    // Each port reaches its owning block through Parent, which must be a CYBlock
                    // or the cast throws InvalidCastException.
                    CYBlock fromBlock = (CYBlock) link.FromPort.Parent;
                    CYBlock toBlock = (CYBlock) link.ToPort.Parent;

                    // A link is added only when both ends produced a model.
                    if (blocks.ContainsKey(fromBlock.uniqueId) && blocks.ContainsKey(toBlock.uniqueId))
                    {
                        // Get the block ports from source and target.
                        CYBlockPort fromPort = (CYBlockPort)link.FromPort;
                        CYBlockPort toPort = (CYBlockPort)link.ToPort;

                        // Block models for links.
                        BlockModel fromBlockModel = blocks[fromBlock.uniqueId];
                        BlockModel toBlockModel = blocks[toBlock.uniqueId];

                        int fromPortValue = fromPort.portValue;
                        int toPortValue = toPort.portValue;

                        // A port value of 0 means no specific port. The source falls back to its
                        // template's first output port, and the target, below, to its first input
                        // port. For example, source portValue 0 with a first output port of Value
                        // 2 gives fromPortValue 2.
                        if (fromPortValue == 0)
                        {
                            IPort outPort = fromBlockModel.TemplateBlock.Ports.FirstOrDefault(p => p.Type.IsOutputPort());
                            fromPortValue = outPort.Value;
                        }

                        if (toPortValue == 0)
                        {
                            IPort inPort = toBlockModel.TemplateBlock.Ports.FirstOrDefault(p => p.Type.IsInputPort());
                            toPortValue = inPort.Value;
                        }

                        // Port values are mapped to port ids. First throws
                        // InvalidOperationException when the template has no port with that value,
                        // and the connector lookups below behave the same way.
                        var fromPortId = fromBlockModel.TemplateBlock.Ports.Where(p => p.Value == fromPortValue).Select(p => p.Id).First();
                        var toPortId = toBlockModel.TemplateBlock.Ports.Where(p => p.Value == toPortValue).Select(p => p.Id).First();

                        // The matching connector's PortId, which equals the id found above, names
                        // each end of the new link.
                        var fromConnector = fromBlockModel.TemplateBlock.Connectors.First(c => c.PortId == fromPortId);
                        var toConnector = toBlockModel.TemplateBlock.Connectors.First(c => c.PortId == toPortId);
                        // Create and add link.
                        BlockLinkModel newLink = new BlockLinkModel(blocks[fromBlock.uniqueId], blocks[toBlock.uniqueId],
                            fromConnector.PortId, toConnector.PortId);

                        // Added on the dispatcher after both of its nodes were added above.
                        Application.Current.Dispatcher.Invoke((() => page.GraphSource.AddLink(newLink)));
                    }
                }
            }
        }
    }
}
