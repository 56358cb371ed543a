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

            Assert.AreEqual(DayOfWeek.Friday, DataMapper.MapIt_Enum("friday", DayOfWeek.Monday));
        }
    }
}
