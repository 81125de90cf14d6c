/*
 * Holds the track layout: an ordered list of nodes joined into a closed loop by their Next and
 * Previous references, the links built between consecutive nodes, a start grid and respot data,
 * and it loads and saves all of it as XML. Each node edit rewires the neighbour references and
 * then rebuilds the whole link list, which also recomputes each link's starting distance and the
 * total lap length. Links and neighbour references are not serialized, so Load restores them after
 * deserializing and then leaves one start-line node, using node 0 when none is flagged.
 */
using Microsoft.Xna.Framework;
using Shared.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using MiniRaceSetupInfo;
using Shared.Utils;

namespace TrackLogic
{
    public class TrackLogic
    {
        private StartGrid startGrid = new StartGrid();
        private RespotManagerTrackInfo respotInfo = new RespotManagerTrackInfo();
        private List<TrackNode> nodes = new List<TrackNode>();
        private List<TrackLink> links = new List<TrackLink>();

        private float totalLength = 0;

        public StartGrid StartGrid { get { return startGrid; } set { startGrid = value; } }
        public List<TrackNode> Nodes
        {
            get
            {
                return nodes;
            }
            // Wires the nodes into a ring. With three nodes, node 0's Previous is node 2 and node
            // 2's Next is (2+1)%3, which is node 0; a single node points to itself. Links are not
            // rebuilt here.
            set
            {
                nodes = value;

                int nNodes = nodes.Count;
                if (nNodes > 1)
                {
                    nodes[0].Previous = nodes[nNodes - 1];
                    nodes[0].Next = nodes[1];
                    for (int i = 1; i < nNodes; ++i)
                    {
                        nodes[i].Previous = nodes[i - 1];
                        nodes[i].Next = nodes[(i + 1) % nNodes];
                    }
                }
                else if (nNodes == 1)
                {
                    nodes[0].Previous = nodes[0];
                    nodes[0].Next = nodes[0];
                }
            }
        }

        public RespotManagerTrackInfo RespotInfo
        {
            get { return respotInfo; }
            set { respotInfo = value; }
        }

        [XmlIgnore]
        public List<TrackLink> Links
        {
            get { return links; }
        }

        [XmlIgnore]
        public float TotalLength
        {
            // Recomputed only by GenerateLinks, so it reflects the last node edit or load.
            get
            {
                return totalLength;
            }
        }

        public TrackLogic()
        {
        }

        /// <summary>
        /// Most members dereference these fields, so the instance cannot be used after Release.
        /// </summary>
        public void Release()
        {
            startGrid = null;
            nodes = null;
            links = null;
            respotInfo = null;
        }

        public void Update(float deltaTime)
        {
        }

        public void DebugRender(DrawHelper drawer)
        {
            // Draw start grid.
            startGrid.DebugRender(drawer);

            // Draw the nodes and the links for the debug.
            foreach (TrackNode n in nodes)
            {
                n.DebugRender(drawer);
            }
        }

        public TrackNode AddNewNode()
        {
            TrackNode node = new TrackNode();
            if (nodes.Count > 0)
            {
                // The new node is placed at the last node's position offset by (10,0,0) in that
                // node's frame. The first node stays at the origin.
                Vector3 vec = new Vector3(10, 0, 0);
                Matrix mat = nodes[nodes.Count - 1].Transformation;
                Vector3 pos = Vector3.Transform(vec, mat);
                node.Position = pos;
            }

            AddNode(node);

            return node;
        }

        internal void AddNode(TrackNode node)
        {
            // Captured before Add so that it indexes the old last node. With two nodes, lastIndex
            // is 1 and the new node lands at index 2, between node 1 and node 0 in the ring.
            int lastIndex = nodes.Count - 1;
            nodes.Add(node);

            if (nodes.Count > 1)
            {
                nodes[lastIndex].Next = node;
                nodes[0].Previous = node;
                node.Next = nodes[0];
                node.Previous = nodes[lastIndex];
            }
            else
            {
                node.Next = node;
                node.Previous = node;
            }

            // Links are rebuilt from scratch, so each edit costs time linear in the node count.
            GenerateLinks();
        }

        public TrackNode InsertNewNode(int index)
        {
            // An index at or past the end appends, which also covers an empty list.
            if (index >= nodes.Count)
            {
                return AddNewNode();
            }

            TrackNode node = new TrackNode();

            TrackNode prevNode;
            if (index == 0)
            {
                // Index 0 wraps around, so the new node goes between the last and first nodes.
                prevNode = nodes[nodes.Count - 1];
            }
            else
            {
                prevNode = nodes[index - 1];
            }
            TrackNode nextNode = nodes[index];

            // Placed at the midpoint of its two neighbours, so (0,0,0) and (20,0,0) give (10,0,0).
            node.Position = 0.5f * (prevNode.Position + nextNode.Position);
            nodes.Insert(index, node);
            node.Next = nextNode;
            node.Previous = prevNode;
            prevNode.Next = node;
            nextNode.Previous = node;

            GenerateLinks();

            return node;
        }

        internal void InsertNode(TrackNode node, int index)
        {
            // Uses the same wiring as InsertNewNode, but for a node supplied by the caller, whose
            // position is kept.
            if (index >= nodes.Count)
            {
                AddNode(node);
                return;
            }

            TrackNode prevNode;
            if (index == 0)
            {
                prevNode = nodes[nodes.Count - 1];
            }
            else
            {
                prevNode = nodes[index - 1];
            }
            TrackNode nextNode = nodes[index];

            nodes.Insert(index, node);
            node.Next = nextNode;
            node.Previous = prevNode;
            prevNode.Next = node;
            nextNode.Previous = node;

            GenerateLinks();
        }

        public void RemoveNode(int index)
        {
        }

        public TrackNode GetNode(int index)
        {
            // Out-of-range indices yield null rather than throwing.
            if (index >= 0 && index < nodes.Count)
            {
                return nodes[index];
            }

            return null;
        }
        
        public int GetNumberOfNodes()
        {
            return nodes.Count;
        }

        private void LinkNodes()
        {
            if (nodes.Count == 0) return;

            // Uses the same ring wiring as the Nodes setter, followed by a link rebuild. Load
            // depends on this because deserialized nodes carry no neighbour references.
            nodes[0].Previous = nodes[nodes.Count - 1];
            if (nodes.Count > 1)
            {
                nodes[0].Next = nodes[1];
            }
            else
            {
                nodes[0].Next = nodes[0];
            }

            for (int i = 1; i < nodes.Count; ++i)
            {
                nodes[i].Previous = nodes[i - 1];
                nodes[i].Next = nodes[(i + 1) % nodes.Count];
            }

            GenerateLinks();
        }

        private void GenerateLinks()
        {
            links.Clear();

            foreach (TrackNode n in nodes)
            {
                // One link per node, to its Next, so a loop of n nodes has n links and a single
                // node yields one zero-length link to itself.
                TrackLink l = new TrackLink(n, n.Next);
                if (links.Count > 0)
                {
                    links[links.Count - 1].NextLink = l;
                }
                links.Add(l);
           }

            if (links.Count > 0)
            {
                // Closes the link chain so that following NextLink never runs off the end.
                links[links.Count - 1].NextLink = links[0];
            }

            totalLength = 0;
            // Each link records the track length before it. Lengths 10, 20 and 30 start at 0, 10
            // and 30, and TotalLength becomes 60.
            for (int i = 0; i < links.Count; ++i)
            {
                links[i].LengthOfTrackAtBeginningOfLink = totalLength;
                totalLength += links[i].Length;
            }
        }

        private void CheckStartLine()
        {
            int indexOfStart = -1;
            for (int i = 0; i < nodes.Count; ++i)
            {
                if (nodes[i].IsStartLineNode)
                {
                    // The first flagged node keeps the flag and any later ones lose it. When none
                    // is flagged, node 0 becomes the start line.
                    if (indexOfStart == -1) indexOfStart = i;
                    else nodes[i].IsStartLineNode = false;
                }
            }

            if (indexOfStart == -1 && nodes.Count > 0)
            {
                nodes[0].IsStartLineNode = true;
            }
        }

        public static TrackLogic Load(string filename)
        {
            TrackLogic track = null;
            try
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    System.Xml.XmlReaderSettings settings = new XmlReaderSettings();
                    settings.IgnoreComments = true;
                    // Comments are ignored and DTDs are refused while reading.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    XmlReader xmlReader = XmlTextReader.Create(reader, settings);

                    XmlSerializer xmlSer = new XmlSerializer(typeof(TrackLogic));
                    // If the document is not a serialized TrackLogic, track stays null and null is
                    // returned.
                    if (xmlSer.CanDeserialize(xmlReader))
                    {
                        track = xmlSer.Deserialize(xmlReader) as TrackLogic;
                        // Restores the neighbour references and links, which the XML does not
                        // contain.
                        track.LinkNodes();
                        track.CheckStartLine();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged with the file name and the exception, and null is
                // returned.
                Log.WriteLine("Error loading track from file: " + filename);
                Log.WriteLine(e.ToString());
                track = null;
            }
            return track;
        }

        public static void Save(TrackLogic trackLogic, string filename)
        {
            // StreamWriter creates or overwrites the file.
            StreamWriter trackFile = new StreamWriter(filename);

            XmlSerializer xmlSer = new XmlSerializer(typeof(TrackLogic));
            xmlSer.Serialize(trackFile, trackLogic);
            trackFile.Close();
        }
    }
}
