/*
 * Builds a scene description from an XML root element. boardPath and actionsPath come from its
 * attributes, and the Root element becomes the SceneNode tree. Each Act under Actions becomes an
 * ActSceneNode, and each Set under Animations becomes a named list of KeyFrame objects. Each call
 * clears earlier actions and animations and replaces Root; Title is left as it was. A missing
 * element or attribute throws a NullReferenceException partway through, after some parts have
 * already been replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SYROFEN.Visual;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Media.Media3D;

namespace SYROFEN.Common
{
    class SceneDef
    {
        private string title;
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        private string boardPath;
        public string BoardPath
        {
            get { return boardPath; }
            set { boardPath = value; }
        }
        private string actionsPath;
        public string ActionsPath
        {
            get { return actionsPath; }
            set { actionsPath = value; }
        }
        private SceneNode root;
        public SceneNode Root
        {
            get { return root; }
            set { root = value; }
        }
        private ArrayList actions;
        public ArrayList Actions
        {
           get { return actions; }
           set { actions = value; }
        }
        private Dictionary<string, ArrayList> animations;
        public Dictionary<string, ArrayList> Animations
        {
            get { return animations;}
            set { animations = value; }
        }
        public SceneDef()
        {
            Title = "";
            BoardPath = "";
            ActionsPath = "";
            Root = null;
            Actions = new ArrayList();
            Animations = new Dictionary<string, ArrayList>();
        }
        public void LoadScene(XmlReader xmlFile)
        {
            // This local root is the XML element; the Root property holds the SceneNode tree.
            var root = XElement.Load(xmlFile);
            // Configure sceneDef
            BoardPath = root.Attribute("boardPath").Value;
            ActionsPath = root.Attribute("actionsPath").Value;
            XElement sceneDef = root.Element("Root");
            Root = new SceneNode();
            Root.LoadNode(sceneDef);
            // Construct Actions
            Actions.Clear();
            foreach (var actDef in root.Element("Actions").Elements("Act"))
            {
                var act = new ActSceneNode();
                act.LoadNode(actDef);
                Actions.Add(act);
            }
            // Construct Animations
            Animations.Clear();
            // Set elements are keyed by their name attribute, and each keeps its KeyFrame elements
            // in document order.
            foreach (var anm in root.Element("Animations").Elements("Set"))
            {
                ArrayList animation = new ArrayList();
                foreach (var frame in anm.Elements("KeyFrame"))
                {
                    KeyFrame keyFrame = new KeyFrame();
                    keyFrame.LoadNode(frame);
                    animation.Add(keyFrame);
                }
                // Two Sets with the same name make Dictionary.Add throw an ArgumentException,
                // leaving only the earlier sets loaded.
                Animations.Add(anm.Attribute("name").Value, animation);
            }
            // The node count is Root's Children plus one for Root itself.
            Logger.Instance.Log(string.Format("Scene loaded. SceneNodes #{0} ActionNodes #{1} AnimationNodes #{2}", Root.Children.Count + 1, Actions.Count, Animations.Count));
        }
        
    }
}
