using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using PetriNetSharp.Engine;

namespace PetriNetSharp
{
    /// <summary>
    /// Acts an an abstraction layer to allow the client code to save and load
    /// a PetriNetGraph object without having to know about the implementation
    /// details of the file saving
    /// </summary>
    public class IOSystem
    {
        public event Action CurrentFileChanged;

        /// <summary>
        /// File extension to use when saving pns files
        /// </summary>
        public const string FILE_EXTENSION = "*pns";

        /// <summary>
        /// The file dialog filter uses pairs of a label and a pattern.
        /// </summary>
        public const string FILE_SAVE_FILTER = "PetriNetSharp Graphs|*.pns|All Files|*.*";
        
        /// <summary>
        /// name of the root element of the xml file, will not change between versions of the store engine
        /// </summary>
        private const string ROOT_NAME = "PetriNetGraph"; 

        /// <summary>
        /// Contstant used as the name of the xml element representing a place
        /// </summary>
        private const string PLACE_NAME = "Place";
        
        /// <summary>
        /// Contstant used as the name of the xml element representing a transition
        /// </summary>
        private const string TRANSITION_NAME = "Transition";

        /// <summary>
        /// Constant used as the name of the container element for transition inputs
        /// </summary>
        private const string INPUT_NAME = "Inputs";

        /// <summary>
        ///  Constant used as the element name for a ref to an input place
        /// </summary>
        private const string INPUT_PLACE_NAME = "InputPlace";

        /// <summary>
        /// Constant used as the name of the container element for transtion outputs
        /// </summary>
        private const string OUTPUT_NAME = "Outputs";

        /// <summary>
        /// Constant used as the name of the element for a ref to output places in transitions
        /// </summary>
        private const string OUTPUT_PLACE_NAME = "OutputPlace";

        /// <summary>
        /// Constant used as the name of the element representing an Arc
        /// </summary>
        private const string ARC_NAME = "Arc";


        /// <summary>
        /// Attribute name for Place and Transition elements, the value is the name of the object
        /// </summary>
        private const string NAME_ATTRIBUTE = "Name";

        /// <summary>
        /// Attribute name for Place and Transition, the value is the locaiton on a canvas of the object 
        /// </summary>
        private const string LOCATION_ATTRIBUTE = "Location";

        /// <summary>
        /// Attribute name for Place and Transitions, value is the uid of the object
        /// </summary>
        private const string UID_ATTRIBUTE = "UID";

        /// <summary>
        /// Attribute name for Place, value is starting tokens of the object
        /// </summary>
        private const string TOKEN_ATTRIBUTE = "Tokens";

        /// <summary>
        /// Attribute name for Place, value is maximum tokens for the object
        /// </summary>
        private const string MAX_TOKEN_ATTRIBUTE = "MaxTokens";

        /// <summary>
        /// Attribute name for Transitions, value is tokens to transfer in or from for the object
        /// </summary>
        private const string TOKENS_TO_TRANSFER = "TokensToTransfer";
        
        /// <summary>
        /// Attribute name for Arcs, value if UID start of the arc
        /// </summary>
        private const string START_ATTRIBUTE = "Start";

        /// <summary>
        /// Attribute name for Arcs, value is UID end of the arc
        /// </summary>
        private const string END_ATTRIBUTE = "End";       
        
        public IOSystem()
        {
            currentFile = "";
        }

        /// <summary>
        /// An empty or null path means the graph has no file, so Save cannot be used yet.
        /// </summary>
        public Boolean HasAFile { get { return !String.IsNullOrEmpty(currentFile); } }
        /// <summary>
        /// Setting this raises CurrentFileChanged every time, even if the path has not changed.
        /// </summary>
        public String CurrentFile { get { return currentFile; } private set { currentFile = value; if (CurrentFileChanged != null) CurrentFileChanged(); } }

        /// <summary>
        /// Saves the given graph to the current file.  
        /// </summary>
        /// <param name="graph"> A PetriNetGraph to be saved </param>
        public void Save(PetriNetGraph graph)
        {
            // Depends on HasAFile; with no current file, SaveAs is given an empty path.
            this.SaveAs(graph, CurrentFile);
        }

        /// <summary>
        /// Saves the given graph to the given path
        /// </summary>
        /// <param name="graph"> A PetriNetGraph to be saved </param>
        /// <param name="file"> String representing the path and file to be saved to </param>
        public void SaveAs(PetriNetGraph graph, String file)
        {
            //debug assert
            Debug.Assert(graph != null, "SaveAs called with graph as null", "SaveAs in IOSystem was called when the parameter: graph was null");
            Debug.Assert(!String.IsNullOrEmpty(file), "SaveAs called withi file null or \"\" ", "Saveas in IOSystem was called when the parameter: file was null or \"\" ");
           

            XDocument doc = new XDocument();
            // The timestamp uses the current culture's short date and time formats, so the comment
            // text differs between machines.
            XComment timeStamp = new XComment(String.Format("Saved on: {0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()));
            doc.Add(timeStamp);

            // Elements are written in the order Place, Transition, Arc, so the UIDs an arc refers
            // to are always defined earlier in the file.
            XElement root = new XElement(ROOT_NAME);
            doc.Add(root);


            //store all the data, but in the order: Place, Transition, Arc

            //store place data
            foreach (Place place in graph.Places)
            {
                XElement placeElement = new XElement(PLACE_NAME,
                    new XAttribute(UID_ATTRIBUTE, place.UID),
                    new XAttribute(NAME_ATTRIBUTE, place.Name),
                    new XAttribute(LOCATION_ATTRIBUTE, place.Location.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute(TOKEN_ATTRIBUTE, place.StartingTokens.ToString()),
                    new XAttribute(MAX_TOKEN_ATTRIBUTE, place.MaxTokens.ToString()));

                root.Add(placeElement);
            }

            //store transitions data
            foreach (Transition transition in graph.Transitions)
            {
                XElement transitionElement = new XElement(TRANSITION_NAME,
                    new XAttribute(UID_ATTRIBUTE, transition.UID),
                    new XAttribute(NAME_ATTRIBUTE, transition.Name),
                    new XAttribute(LOCATION_ATTRIBUTE, transition.Location.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute(TOKENS_TO_TRANSFER, transition.TokensToTransfer.ToString())
                    );


                root.Add(transitionElement);
            }

            foreach (Arc arc in graph.Arcs)
            {
                // Arcs are stored only as UIDs of their start and end; the direction comes from
                // which UID is the start.
                XElement arcElement = new XElement(ARC_NAME,
                    new XAttribute(START_ATTRIBUTE, arc.Start.UID),
                    new XAttribute(END_ATTRIBUTE, arc.End.UID));

                root.Add(arcElement);
                
            }


            doc.Save(file);
            // CurrentFile is updated only after doc.Save returns, so a failed write leaves the old
            // path in place.
            CurrentFile = file;
        }


        /// <summary>
        /// Loads a PetriNetGraph from the specified file
        /// </summary>
        /// <param name="file"> String representing the file to load from </param>
        public PetriNetGraph Load(String file)
        {
            PetriNetGraph graph = new PetriNetGraph();

            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are forbidden and no resolver is set, so a loaded file cannot pull in external
            // entities or expand entity definitions.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;

            XDocument doc;
            using (XmlReader reader = XmlReader.Create(file, settings))
                doc = XDocument.Load(reader);

            //load the place definitions
            var placeDefinitions = (from place in doc.Root.Elements()
                                   where place.Name.LocalName.Equals(PLACE_NAME)
                                   select place);


            // A missing attribute gives null and throws on .Value, and a bad number throws from
            // int.Parse. Either error stops the load, and no partial graph is returned.
            foreach (var definition in placeDefinitions)
            {
                Place place = new Place(Point.Parse(definition.Attribute(LOCATION_ATTRIBUTE).Value),
                                        definition.Attribute(NAME_ATTRIBUTE).Value,
                                        definition.Attribute(UID_ATTRIBUTE).Value,
                                        int.Parse(definition.Attribute(TOKEN_ATTRIBUTE).Value),
                                        int.Parse(definition.Attribute(MAX_TOKEN_ATTRIBUTE).Value));


                graph.AddPlace(place);
            }

            //load the transition definitions
            var transitionDefinitions = (from transition in doc.Root.Elements()
                                        where transition.Name.LocalName.Equals(TRANSITION_NAME)
                                        select transition);
            // Transitions are loaded after places, and arcs after both, so the UID lookups below
            // can find their objects.
            foreach (var definition in transitionDefinitions)
            {
                Transition transition = new Transition(definition.Attribute(NAME_ATTRIBUTE).Value,
                                                     Point.Parse(definition.Attribute(LOCATION_ATTRIBUTE).Value),
                                                     definition.Attribute(UID_ATTRIBUTE).Value,
                                                     int.Parse(definition.Attribute(TOKENS_TO_TRANSFER).Value));

                graph.AddTransition(transition);
            }
            
            //load the arcs


            var arcDefinitions = (from arc in doc.Root.Elements()
                                              where arc.Name.LocalName.Equals(ARC_NAME)
                                              select arc);
            foreach(var definition in arcDefinitions)
            {
                // The UID format decides which collection is searched. A UID that matches neither
                // format leaves the endpoint null, and only debug builds check for it.
                PetriObject start = null;
                PetriObject end = null;

                // get the attribute value
                XAttribute attribute = definition.Attribute(START_ATTRIBUTE);
                
                //get the proper object
                if (PetriNetGraph.IsPlaceUID(attribute.Value))
                    start = graph.GetPlace(attribute.Value);
                else if (PetriNetGraph.IsTransitionUID(attribute.Value))
                    start = graph.GetTransition(attribute.Value);

                //debug assert
                Debug.Assert(start != null, "While loading the start UID for an Arc the UID was not found", String.Format("The start UID for an arc was not found, the UID was: {0}", attribute.Value));

                // do the same on the endpoint
                attribute = definition.Attribute(END_ATTRIBUTE);

                if (PetriNetGraph.IsPlaceUID(attribute.Value))
                    end = graph.GetPlace(attribute.Value);
                else if (PetriNetGraph.IsTransitionUID(attribute.Value))
                    end = graph.GetTransition(attribute.Value);

                //debgu assert
                Debug.Assert(end != null, "While loading the end UID for an Arc the UID was not found", String.Format("The end UID for an arc was not found, the UID was: {0}", attribute.Value));

                //make the arc
                Arc arc = new Arc(start, end);

                graph.AddArc(arc);


            }

            // CurrentFile changes only after a full, successful load.
            CurrentFile = file;

            return graph;
        }
        /// <summary>
        /// The file location of the currently open graph, format is any acceptible format that can
        /// be passed to the constructor of a System.IO.FileStream.  An empty string indicates no currently
        /// available file
        /// </summary>
        private string currentFile;

    }
}
