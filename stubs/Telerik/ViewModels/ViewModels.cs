// Stand-in for Telerik UI for WPF (diagram view-model bases and graph sources), written from the
// calls FenriRix makes. The graph sources keep their nodes and links; RadDiagram shows them and
// saves, loads, copies and pastes them through SerializationInfo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ItemViewModelBase : ViewModelBase
    {
        private object content;
        private Point position;

        public object Content
        {
            get { return this.content; }
            set
            {
                if (!Equals(this.content, value))
                {
                    this.content = value;
                    this.OnPropertyChanged("Content");
                }
            }
        }

        public Point Position
        {
            get { return this.position; }
            set
            {
                if (this.position != value)
                {
                    this.position = value;
                    this.OnPropertyChanged("Position");
                }
            }
        }
    }

    public class NodeViewModelBase : ItemViewModelBase
    {
    }

    public class LinkViewModelBase<T> : ItemViewModelBase, ILink where T : NodeViewModelBase
    {
        private T source;
        private T target;

        public LinkViewModelBase()
        {
        }

        public LinkViewModelBase(T source, T target)
        {
            this.source = source;
            this.target = target;
        }

        public T Source
        {
            get { return this.source; }
            set
            {
                this.source = value;
                this.OnPropertyChanged("Source");
            }
        }

        public T Target
        {
            get { return this.target; }
            set
            {
                this.target = value;
                this.OnPropertyChanged("Target");
            }
        }

        object ILink.Source
        {
            get { return this.Source; }
            set { this.Source = (T)value; }
        }

        object ILink.Target
        {
            get { return this.Target; }
            set { this.Target = (T)value; }
        }
    }

    /// <summary>What RadDiagram.GraphSource accepts.</summary>
    public interface IGraphSource
    {
        IEnumerable Items { get; }
        IEnumerable<ILink> Links { get; }
    }

    /// <summary>How RadDiagram drives a graph source.</summary>
    internal interface IDiagramGraphSource : IGraphSource
    {
        INotifyCollectionChanged ItemsChanged { get; }
        INotifyCollectionChanged LinksChanged { get; }
        object CreateNodeFor(IShape shape);
        void AddNodeObject(object node, bool restore);
        void RemoveNodeObject(object node);
        void AddLinkObject(object link, bool restore);
        void RemoveLinkObject(object link);
        bool CanSerialize { get; }
        void BeginDeserialize();
        void SerializeNodeObject(object node, SerializationInfo info);
        object DeserializeNodeObject(IShape shape, SerializationInfo info);
        void SerializeLinkObject(object link, SerializationInfo info);
        object DeserializeLinkObject(IConnection connection, SerializationInfo info);
    }

    public class ObservableGraphSourceBase<TNode, TLink> : ViewModelBase, IDiagramGraphSource where TLink : ILink
    {
        public ObservableGraphSourceBase()
        {
            this.InternalItems = new ObservableCollection<TNode>();
            this.InternalLinks = new ObservableCollection<TLink>();
        }

        public ObservableCollection<TNode> InternalItems { get; private set; }

        public ObservableCollection<TLink> InternalLinks { get; private set; }

        public IEnumerable Items
        {
            get { return this.InternalItems; }
        }

        public IEnumerable<TLink> Links
        {
            get { return this.InternalLinks; }
        }

        IEnumerable<ILink> IGraphSource.Links
        {
            get { return this.InternalLinks.Cast<ILink>(); }
        }

        public virtual void AddNode(TNode node)
        {
            if (node != null)
            {
                this.InternalItems.Add(node);
            }
        }

        public virtual bool RemoveItem(TNode node)
        {
            return this.InternalItems.Remove(node);
        }

        public virtual void AddLink(TLink link)
        {
            if (link != null)
            {
                this.InternalLinks.Add(link);
            }
        }

        public virtual bool RemoveLink(TLink link)
        {
            return this.InternalLinks.Remove(link);
        }

        /// <summary>The node for a shape the user put on the diagram.</summary>
        public virtual object CreateNode(IShape shape)
        {
            object node = shape.Content;
            if (!(node is TNode) && !typeof(TNode).IsAbstract && typeof(TNode).GetConstructor(Type.EmptyTypes) != null)
            {
                node = Activator.CreateInstance(typeof(TNode));
                ItemViewModelBase item = node as ItemViewModelBase;
                if (item != null)
                {
                    item.Position = shape.Position;
                }
            }

            return node;
        }

        /// <summary>Removes every link, then every node.</summary>
        public virtual void Clear()
        {
            this.InternalLinks.Clear();
            this.InternalItems.Clear();
        }

        INotifyCollectionChanged IDiagramGraphSource.ItemsChanged
        {
            get { return this.InternalItems; }
        }

        INotifyCollectionChanged IDiagramGraphSource.LinksChanged
        {
            get { return this.InternalLinks; }
        }

        object IDiagramGraphSource.CreateNodeFor(IShape shape)
        {
            return this.CreateNode(shape);
        }

        void IDiagramGraphSource.AddNodeObject(object node, bool restore)
        {
            if (node is TNode)
            {
                if (restore)
                {
                    this.InternalItems.Add((TNode)node);
                }
                else
                {
                    this.AddNode((TNode)node);
                }
            }
        }

        void IDiagramGraphSource.RemoveNodeObject(object node)
        {
            if (node is TNode)
            {
                this.RemoveItem((TNode)node);
            }
        }

        void IDiagramGraphSource.AddLinkObject(object link, bool restore)
        {
            if (link is TLink)
            {
                if (restore)
                {
                    this.InternalLinks.Add((TLink)link);
                }
                else
                {
                    this.AddLink((TLink)link);
                }
            }
        }

        void IDiagramGraphSource.RemoveLinkObject(object link)
        {
            if (link is TLink)
            {
                this.RemoveLink((TLink)link);
            }
        }

        internal virtual bool CanSerialize
        {
            get { return false; }
        }

        bool IDiagramGraphSource.CanSerialize
        {
            get { return this.CanSerialize; }
        }

        internal virtual void BeginDeserialize()
        {
        }

        void IDiagramGraphSource.BeginDeserialize()
        {
            this.BeginDeserialize();
        }

        internal virtual void SerializeNodeObject(object node, SerializationInfo info)
        {
        }

        void IDiagramGraphSource.SerializeNodeObject(object node, SerializationInfo info)
        {
            this.SerializeNodeObject(node, info);
        }

        internal virtual object DeserializeNodeObject(IShape shape, SerializationInfo info)
        {
            return null;
        }

        object IDiagramGraphSource.DeserializeNodeObject(IShape shape, SerializationInfo info)
        {
            return this.DeserializeNodeObject(shape, info);
        }

        internal virtual void SerializeLinkObject(object link, SerializationInfo info)
        {
        }

        void IDiagramGraphSource.SerializeLinkObject(object link, SerializationInfo info)
        {
            this.SerializeLinkObject(link, info);
        }

        internal virtual object DeserializeLinkObject(IConnection connection, SerializationInfo info)
        {
            return null;
        }

        object IDiagramGraphSource.DeserializeLinkObject(IConnection connection, SerializationInfo info)
        {
            return this.DeserializeLinkObject(connection, info);
        }
    }

    /// <summary>
    /// A graph source RadDiagram can save and load: each node is written under its unique id, each
    /// link under the ids of its two nodes, and loading rejoins links to the nodes cached by id.
    /// </summary>
    public class SerializableGraphSourceBase<TNode, TLink> : ObservableGraphSourceBase<TNode, TLink> where TLink : ILink
    {
        public const string NodeUniqueIdKey = "NodeUniqueIdKey";
        public const string SourceUniqueIdKey = "SourceUniqueId";
        public const string TargetUniqueIdKey = "TargetUniqueId";

        public SerializableGraphSourceBase()
        {
            this.CachedNodes = new Dictionary<string, TNode>();
        }

        /// <summary>Nodes read so far in the current load or paste, by unique id.</summary>
        public Dictionary<string, TNode> CachedNodes { get; private set; }

        public virtual string GetNodeUniqueId(TNode node)
        {
            return node == null ? string.Empty : node.GetHashCode().ToString();
        }

        public virtual void SerializeNode(TNode node, SerializationInfo info)
        {
            info[NodeUniqueIdKey] = this.GetNodeUniqueId(node);
        }

        public virtual TNode DeserializeNode(IShape shape, SerializationInfo info)
        {
            return default(TNode);
        }

        public virtual void SerializeLink(TLink link, SerializationInfo info)
        {
            if (link.Source is TNode)
            {
                info[SourceUniqueIdKey] = this.GetNodeUniqueId((TNode)link.Source);
            }

            if (link.Target is TNode)
            {
                info[TargetUniqueIdKey] = this.GetNodeUniqueId((TNode)link.Target);
            }
        }

        /// <summary>A new link between the cached nodes the ids name; an unknown id leaves that end null.</summary>
        public virtual TLink DeserializeLink(IConnection connection, SerializationInfo info)
        {
            TLink link = Activator.CreateInstance<TLink>();
            TNode node;
            if (info[SourceUniqueIdKey] != null && this.CachedNodes.TryGetValue(info[SourceUniqueIdKey].ToString(), out node))
            {
                link.Source = node;
            }

            if (info[TargetUniqueIdKey] != null && this.CachedNodes.TryGetValue(info[TargetUniqueIdKey].ToString(), out node))
            {
                link.Target = node;
            }

            return link;
        }

        internal override bool CanSerialize
        {
            get { return true; }
        }

        internal override void BeginDeserialize()
        {
            this.CachedNodes.Clear();
        }

        internal override void SerializeNodeObject(object node, SerializationInfo info)
        {
            if (node is TNode)
            {
                this.SerializeNode((TNode)node, info);
            }
        }

        internal override object DeserializeNodeObject(IShape shape, SerializationInfo info)
        {
            return this.DeserializeNode(shape, info);
        }

        internal override void SerializeLinkObject(object link, SerializationInfo info)
        {
            if (link is TLink)
            {
                this.SerializeLink((TLink)link, info);
            }
        }

        internal override object DeserializeLinkObject(IConnection connection, SerializationInfo info)
        {
            return this.DeserializeLink(connection, info);
        }
    }
}
