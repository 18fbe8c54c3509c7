/*
 * Holds one scene in memory: a title, two paths, a tree of scene nodes under Root, a list of
 * actions and named key-frame sets. It can rebuild all of this from scene XML. The constructor
 * leaves the strings empty and Root null. Actions and Animations start empty but not null, so
 * callers can use them before any load. LoadScene hands the Root element to a new SceneNode, then
 * builds one KeyFrame collection per Set element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;
using SYROFEN.Editor.Common;

namespace SYROFEN.Common
{
    class SceneDef
    {
        private string m_title;
        public string Title
        {
            get { return this.m_title; }
            set { this.m_title = value; }
        }

        private string m_boardPath;
        public string BoardPath
        {
            get { return this.m_boardPath; }
            set { this.m_boardPath = value; }
        }

        private string m_actionsPath;
        public string ActionsPath
        {
            get { return this.m_actionsPath; }
            set { this.m_actionsPath = value; }
        }

        private SceneNode m_root;
        public SceneNode Root
        {
            get { return this.m_root; }
            set { this.m_root = value; }
        }

        private ArrayList m_actions;
        public ArrayList Actions
        {
            get { return this.m_actions; }
            set { this.m_actions = value; }
        }

        private Dictionary<string, ObservableCollection<KeyFrame>> m_animations;
        public Dictionary<string, ObservableCollection<KeyFrame>> Animations
        {
            get { return this.m_animations; }
            set { this.m_animations = value; }
        }

        public SceneDef()
        {
            this.Title = "";
            this.BoardPath = "";
            this.ActionsPath = "";
            this.Root = null;
            this.Actions = new ArrayList();
            this.Animations = new Dictionary<string, ObservableCollection<KeyFrame>>();
        }

        /// <summary>
        /// The whole document is read from the reader first. Fields are then replaced one at a
        /// time, so a missing attribute or element throws NullReferenceException partway through
        /// and leaves the object mixed. For example, a file without a title attribute still
        /// replaces BoardPath and ActionsPath before the throw.
        /// </summary>
        public void LoadScene(XmlReader xmlFile)
        {
            XElement scene = XElement.Load(xmlFile);
            this.BoardPath = scene.Attribute("boardPath").Value;
            this.ActionsPath = scene.Attribute("actionsPath").Value;
            this.Title = scene.Attribute("title").Value;

            // Load scene tree
            XElement rootElem = scene.Element("Root");
            this.Root = new SceneNode();
            this.Root.LoadNode(rootElem);

            // Clear action list
            this.Actions.Clear();

            // Load animation lists
            this.Animations.Clear();
            // A missing Animations element throws here, after Root has already been replaced. A
            // Set with no KeyFrame children gives an empty collection.
            IEnumerable<XElement> animationsEnum = scene.Element("Animations").Elements("Set");
            foreach (XElement animElem in animationsEnum)
            {
                ObservableCollection<KeyFrame> keyFrms = new ObservableCollection<KeyFrame>();
                IEnumerable<XElement> keyFramesEn = animElem.Elements("KeyFrame");
                foreach (XElement keyElem in keyFramesEn)
                {
                    KeyFrame keyFm = new KeyFrame();
                    keyFm.LoadNode(keyElem);
                    keyFrms.Add(keyFm);
                }

                // Dictionary.Add throws ArgumentException when two Set elements share a name, and
                // the sets read before that one stay in Animations.
                this.Animations.Add(animElem.Attribute("name").Value, keyFrms);
            }
        }
    }
}
