/*
 * Holds one chain of diagram shapes, the lowest block number and shape set given at construction,
 * a settable height, and a list of shape/point pairs that starts empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace FenriRix.Models
{
    public class BlockChainInfo
    {
        public int LowestBlockNumber { get; private set; }
        public IEnumerable<IShape> ShapesInChain { get; private set; }
        public double Height { get; set; }

        public List<Tuple<IShape, Point>> TemporaryPositions { get; set; } = new List<Tuple<IShape, Point>>();

        public BlockChainInfo(int chainBlockNumber, IEnumerable<IShape> shapesInChain)
        {
            LowestBlockNumber = chainBlockNumber;
            ShapesInChain = shapesInChain;
        }
    }
}
