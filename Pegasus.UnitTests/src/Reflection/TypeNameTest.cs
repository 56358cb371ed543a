/*
 * Checks how TypeName splits assembly-qualified names into the full type name, the assembly name,
 * generic arguments and array parts, and how it rebuilds a name with new generic arguments.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Reflection;

namespace Pegasus.UnitTests.Reflection
{
    [TestClass]
    public class TypeNameTest
    {
        /// <summary>
        /// A plain type name and an open generic definition have no generic arguments.
        /// </summary>
        [TestMethod]
        public void NamesWithoutArguments()
        {
            Assert.AreEqual(0, new TypeName("System.Int32, mscorlib").GenericParameters.Count);

            // The backtick gives the arity, but with no bracketed arguments there is nothing to
            // parse, and the + of a nested type stays in the full name.
            TypeName open = new TypeName("System.Collections.Generic.Dictionary`2+Enumerator, mscorlib");
            Assert.AreEqual("System.Collections.Generic.Dictionary`2+Enumerator", open.FullTypeName);
            Assert.AreEqual("mscorlib", open.AssemblyName);
            Assert.AreEqual(0, open.GenericParameters.Count);
            // Without a comma there is no assembly part, so the full name is the whole text.
            Assert.AreEqual("System.Collections.Generic.List`1", new TypeName("System.Collections.Generic.List`1").FullTypeName);
        }

        [TestMethod]
        public void ArrayNames()
        {
            TypeName array = new TypeName("System.Int32[], mscorlib");
            // BaseTypeName drops the array brackets, while DisplayName keeps them and drops the
            // assembly.
            Assert.AreEqual("System.Int32", array.BaseTypeName);
            Assert.AreEqual("System.Int32[]", array.DisplayName);
            // A rank-two array, [,], reduces to the same base name.
            Assert.AreEqual("System.Int32", new TypeName("System.Int32[,], mscorlib").BaseTypeName);
        }

        [TestMethod]
        public void ReplaceArgumentsOfNameWithoutAssembly()
        {
            TypeName list = new TypeName("System.Collections.Generic.List`1[[System.Int32, mscorlib]]");
            TypeName replaced = list.ReplaceGenericParameters(new TypeName[] { new TypeName("System.String, mscorlib") });
            Assert.AreEqual("System.Collections.Generic.List`1[[System.String, mscorlib]]", replaced.FullTypeName);
            // Only the argument changes; the outer name had no assembly, so none is added.
            Assert.AreEqual(string.Empty, replaced.AssemblyName);
        }
    }
}
