/*
 * Checks that the editor's KeyFrame reads a saved set: times, targets and coordinates, in document
 * order. It also checks that the editor and the client read decimal points alike under a comma
 * culture, and that a node without a coordinate is refused. The extern alias lets the editor
 * assembly's SYROFEN.Common types sit beside the client's types of the same names. The bare
 * aliases name the editor's types, and global:: names the client's.
 */
extern alias editor;

using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using AnimationNode = editor::SYROFEN.Common.AnimationNode;
using KeyFrame = editor::SYROFEN.Common.KeyFrame;

namespace SYROFEN.Tests
{
    public class EditorTests
    {
        [Fact]
        public void KeyFramesReadASavedSetInOrder()
        {
            XElement set = XElement.Parse(
                "<Set name='Move'>" +
                "<KeyFrame tsec='0.00'><AnimationNode target='Box' x='0' y='0' z='0' /></KeyFrame>" +
                "<KeyFrame tsec='2.50'><AnimationNode target='Box' x='10' y='-5' z='1.5' />" +
                "<AnimationNode target='Lid' x='1' y='2' z='3' /></KeyFrame>" +
                "</Set>");
            // Each KeyFrame element is loaded into its own instance, so the array keeps document
            // order.
            KeyFrame[] frames = set.Elements("KeyFrame").Select(e => { KeyFrame kf = new KeyFrame(); kf.LoadNode(e); return kf; }).ToArray();

            Assert.Equal(new[] { 0.0, 2.5 }, frames.Select(f => f.TSec));
            AnimationNode[] last = frames[1].Nodes.Cast<AnimationNode>().ToArray();
            Assert.Equal(new[] { "Box", "Lid" }, last.Select(n => n.Target));
            Assert.Equal(new[] { 10.0, -5.0, 1.5 }, new[] { last[0].X, last[0].Y, last[0].Z });

            // The editor and the client read the same decimal points on a decimal-comma machine.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // In de-DE a comma is the decimal separator, so culture-dependent parsing would
            // misread "2.50".
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                KeyFrame frame = new KeyFrame();
                frame.LoadNode(set.Elements("KeyFrame").Last());
                global::SYROFEN.Common.KeyFrame clientFrame = new global::SYROFEN.Common.KeyFrame();
                clientFrame.LoadNode(set.Elements("KeyFrame").Last());
                // Both readers must give the time 2.5 and the first node's z of 1.5.
                Assert.Equal(new[] { 2.5, 1.5, 2.5, 1.5 }, new[] { frame.TSec, ((AnimationNode)frame.Nodes[0]).Z,
                    clientFrame.TSec, ((global::SYROFEN.Common.AnimationNode)clientFrame.Nodes[0]).Z });
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // This node has no z attribute, so LoadNode must throw.
            XElement broken = XElement.Parse("<KeyFrame tsec='1.00'><AnimationNode target='Box' x='1' y='2' /></KeyFrame>");
            Assert.ThrowsAny<Exception>(() => new KeyFrame().LoadNode(broken));
        }
    }
}
