using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState;
using Intel.DAL.Common.IState.Car;
using Intel.DAL.Common.IState.Snl;

namespace IState.Car.Example
{
    public static class Program
    {
        public static void Main()
        {
            Factory factory = Factory.CommonFactory;

            // A 32-bit register "ctrl" with a 4-bit field "en" at 3:0 and an 8-bit field "mode" at 15:8.
            IStateVertex ctrl = factory.CreateVertex(new IndexListOffsetSize(0, 32), "control register", new Dictionary<string, string>(), 0x10, "ctrl");
            factory.AddChild(ctrl, factory.CreateVertex(new IndexListOffsetSize(0, 4), "enables", null, 0, "en"), "en", 0);
            factory.AddChild(ctrl, factory.CreateVertex(new IndexListOffsetSize(0, 8), "mode", null, 0, "mode"), "mode", 8);
            IStateNav nav = factory.CreateNavAtFirstInstances(ctrl);

            // Bind the tree to 32 bits of data in a container.
            factory.CreateContainer(nav);
            factory.SetDataStoreBinding(nav, new BitData(32), 0);

            // Write one field and read it back through its parent.
            nav.MoveToNode("mode");
            nav.Write(new BitData("0xA5"));
            nav.MoveToParent();
            Console.WriteLine("ctrl = " + nav.Read().ToHex());

            // Move by a path, and find the fields whose names start with "e".
            nav.MoveToNode("en");
            Console.WriteLine(nav.Path + " = " + nav.Read().ToHex());
            nav.MoveToParent();
            foreach (IStateNav found in nav.FindAllDown(new SnlNodeInfo("e*", "")))
            {
                Console.WriteLine("found " + found.Path);
            }

            Console.WriteLine(nav.ToXml());
        }
    }
}
