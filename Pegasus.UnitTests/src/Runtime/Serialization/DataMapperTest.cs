/*
 * Maps objects of one class onto another through the DataMapper routes and checks the copied
 * values. MapItTest sends one Source through MapIt, MapIt_Soap and MapIt_Reflection, and also maps
 * a lowercase day name to a DayOfWeek. The graph test uses MapIt_Reflection on classes whose
 * members differ in type and that refer back to a parent.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Runtime.Serialization;

#pragma warning disable 618

namespace Pegasus.UnitTests.Runtime.Serialization
{
    /// <summary>
    /// Maps one class onto another of the same shape.
    /// </summary>
    [TestClass]
    public class DataMapperTest
    {
        [Serializable]
        public class Source
        {
            public string Name;
            public int Count;
        }

        [Serializable]
        public class Destination
        {
            public string Name;
            public int Count;
        }

        [TestMethod]
        public void MapItTest()
        {
            Source source = new Source();
            source.Name = "mapped";
            source.Count = 7;

            foreach (object result in new object[] { DataMapper.MapIt(source, typeof(Destination)),
                DataMapper.MapIt_Soap(source, typeof(Destination)), DataMapper.MapIt_Reflection(source, typeof(Destination)) })
            {
                Destination destination = (Destination)result;
                Assert.AreEqual("mapped", destination.Name);
                Assert.AreEqual(7, destination.Count);
            }

            // The lowercase "friday" still gives Friday, so the name match ignores case.
            Assert.AreEqual(DayOfWeek.Friday, DataMapper.MapIt_Enum("friday", DayOfWeek.Monday));
        }

        /// <summary>
        /// Node differs from Node2 in member types: Count goes from int to long and Size from int
        /// to string.
        /// </summary>
        public class Node
        {
            public int Count;
            public int Size;
            public Node Parent;
            public Node[] Children;
            public string Kind { get { return "node"; } }
        }

        public class Node2
        {
            public long Count;
            public string Size;
            public Node2 Parent;
            public Node2[] Children;
            public string Kind { get { return "node2"; } }
        }

        /// <summary>
        /// Members of other simple types, a read-only property and a child referring to its parent.
        /// </summary>
        [TestMethod]
        public void MapIt_ReflectionGraphTest()
        {
            Node root = new Node();
            root.Count = 7;
            root.Size = 3;
            root.Children = new Node[] { new Node() };
            root.Children[0].Parent = root;

            // Count widens from 7 to 7L and Size 3 becomes "3". The child's Parent must be the
            // mapped root itself, not a second copy, so the cycle is kept rather than followed
            // again.
            Node2 result = (Node2)DataMapper.MapIt_Reflection(root, typeof(Node2));
            Assert.AreEqual(7L, result.Count);
            Assert.AreEqual("3", result.Size);
            Assert.AreSame(result, result.Children[0].Parent);
        }
    }
}
