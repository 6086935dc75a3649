/*
 * Exercises the data helpers of the common library. It builds a data store from XML settings
 * through DataStoreFactory and round-trips a DataStoreObject through XmlSerializer. It checks that
 * NamedObjectCollection keys by name and raises change events. It sends a file through XML with
 * SerializedFile and checks that its temp copy, and an AutoCleanupTempStream file, are deleted
 * after dispose. It loads types, initialization agents and resource strings by their
 * assembly-qualified names. InitAgent and TestResources are the targets those name-based loaders
 * find.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Alvovio.CCS.Common.Collections.Generic;
using Alvovio.CCS.Common.ComponentInitialization;
using Alvovio.CCS.Common.DataStore;
using Alvovio.CCS.Common.IO;
using Alvovio.CCS.Common.Reflection;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// Calls is static, so the test compares it before and after one invocation instead of
    /// expecting a fixed count.
    /// </summary>
    public class InitAgent : IComponentInitializationAgent
    {
        public static int Calls;
        public void InitializeComponent() { Calls++; }
    }

    /// <summary>
    /// Read by name through ResourceHelper, one property public and one internal. It also serves as
    /// a type that is not an IComponentInitializationAgent, for the failure cases.
    /// </summary>
    public static class TestResources
    {
        public static string Greeting { get { return "hello resource"; } }
        internal static string Hidden { get { return "internal resource"; } }
    }

    public class CommonDataTests
    {
        static string StoreType = typeof(DictionaryDataStore<DataStoreObject>).AssemblyQualifiedName;

        [Fact]
        public void DataStoreSettingsXmlBuildsTheStore()
        {
            // The test expects the {appSettings.StoreServer} placeholder to read back as the
            // StoreServer setting, ldap.example. Port stays the literal 389, and the inner element
            // becomes NestedDataStore.
            string xml = "<Datastore ObjectFQN=\"" + StoreType + "\" Server=\"{appSettings.StoreServer}\" Port=\"389\">"
                + "<Datastore ObjectFQN=\"nested\" /></Datastore>";
            DataStoreSettings settings = (DataStoreSettings)new XmlSerializer(typeof(DataStoreSettings)).Deserialize(new StringReader(xml));
            Assert.Equal(StoreType, settings.ObjectFQN);
            Assert.Equal("ldap.example", settings.Settings["Server"]);
            Assert.Equal("389", settings.Settings["Port"]);
            Assert.Equal("nested", settings.NestedDataStore.ObjectFQN);

            // The factory creates the type named in ObjectFQN; a type name that cannot be found
            // gives DataStoreException.
            IDataStore<DataStoreObject> store = DataStoreFactory.Create<DataStoreObject>(settings);
            store.Add(new DataStoreObject("urn:one"));
            Assert.Single(store);
            Assert.Throws<DataStoreException>(() => DataStoreFactory.Create<DataStoreObject>(new DataStoreSettings("No.Such.Type, Nowhere")));
        }

        [Fact]
        public void DataStoreObjectsRoundTripThroughXml()
        {
            DataStoreObject original = new DataStoreObject("urn:host") { Revision = "1.2" };
            original.Data["Path"] = "/srv/data";
            original.Data["Owner"] = "ops";
            StringWriter text = new StringWriter();
            new XmlSerializer(typeof(DataStoreObject)).Serialize(text, original);

            DataStoreObject copy = (DataStoreObject)new XmlSerializer(typeof(DataStoreObject)).Deserialize(new StringReader(text.ToString()));
            Assert.Equal("urn:host", copy.Uri);
            Assert.Equal("1.2", copy.Revision);
            // "path" finds the key written as "Path", so Data keys ignore case after the round
            // trip.
            Assert.Equal("/srv/data", copy.Data["path"]);
            Assert.Equal("ops", copy.Data["Owner"]);
        }

        [Fact]
        public void NamedCollectionsKeyByNameAndReportChanges()
        {
            List<string> changes = new List<string>();
            using (NamedObjectCollection<DataStoreObject> items = new NamedObjectCollection<DataStoreObject>())
            {
                ((INotifyContainerChanged)items).ContainerChanged += (sender, ea) => changes.Add(ea.ChangeType + ":" + ea.ItemName);
                items.Add(new DataStoreObject("urn:A"));
                items.Add(new DataStoreObject("urn:B"));
                // Items are keyed by their name, here the URI, and matched without regard to case.
                Assert.True(items.Contains("URN:a"));
                Assert.Equal(new[] { "urn:B" }, items.Where(i => i.Name.EndsWith("B")).Select(i => i.Name));
                Assert.True(items.Remove("urn:a"));
                // The second Remove finds nothing and returns false; it adds no event, so three
                // changes remain. The removal event carries the stored name "urn:A", not the
                // "urn:a" used to remove it.
                Assert.False(items.Remove("urn:a"));
                Assert.Equal(1, items.Count);
            }
            Assert.Equal(new[] { "ItemAdded:urn:A", "ItemAdded:urn:B", "ItemRemoved:urn:A" }, changes);
        }

        [Fact]
        public void FilesTravelInsideXmlAndTempFilesAreCleanedUp()
        {
            string source = Path.Combine(TestSupport.TempDir(), "payload.bin");
            // 50000 bytes in a (i * 7) % 251 pattern, so bytes out of place would fail the
            // comparison below.
            byte[] content = Enumerable.Range(0, 50000).Select(i => (byte)(i * 7 % 251)).ToArray();
            File.WriteAllBytes(source, content);

            StringWriter xml = new StringWriter();
            using (SerializedFile file = new SerializedFile(source))
            {
                SerializedFile.Serializer.Serialize(xml, file);
            }
            // Serializing leaves the source file where it was.
            Assert.True(File.Exists(source));
            Assert.Contains("<Chunk>", xml.ToString());

            SerializedFile read = (SerializedFile)SerializedFile.Serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.Equal("payload.bin", read.Filename);
            string copy;
            using (Stream stream = read.Content)
            {
                // The deserialized content is a FileStream on a temporary copy; its name is kept
                // to check that the copy is deleted.
                copy = ((FileStream)stream).Name;
                MemoryStream bytes = new MemoryStream();
                stream.CopyTo(bytes);
                Assert.Equal(content, bytes.ToArray());
            }
            read.Dispose();
            // WaitFor polls, since the copy may be deleted some time after Dispose.
            TestSupport.WaitFor(() => !File.Exists(copy));

            // An empty Chunk adds no bytes.
            string withEmptyXml = xml.ToString().Insert(xml.ToString().LastIndexOf("</Chunk>") + "</Chunk>".Length, "<Chunk />");
            // Run on a task with a ten-second limit, so a hang on the empty Chunk fails the test
            // instead of blocking it.
            Task<SerializedFile> withEmpty = Task.Run(() => (SerializedFile)SerializedFile.Serializer.Deserialize(new StringReader(withEmptyXml)));
            Assert.True(withEmpty.Wait(10000));
            using (SerializedFile file = withEmpty.Result)
            using (Stream stream = file.Content)
            {
                Assert.Equal(content.Length, stream.Length);
            }

            string temp;
            // The factory is given the temp file name to open; the file must be gone once the
            // wrapper is disposed.
            using (AutoCleanupTempStream<FileStream> stream = new AutoCleanupTempStream<FileStream>(name => new FileStream(name, FileMode.Create)))
            {
                temp = stream.Filename;
                stream.Stream.WriteByte(1);
            }
            TestSupport.WaitFor(() => !File.Exists(temp));

            // The factory throws inside the constructor, and the IOException must come out.
            // Task.Wait wraps it in AggregateException.
            Task failing = Task.Run(() => new AutoCleanupTempStream<FileStream>(name => { throw new IOException("no space"); }));
            Assert.IsType<IOException>(Assert.Throws<AggregateException>(() => failing.Wait(10000)).InnerException);
        }

        [Fact]
        public void ObjectsAndResourcesLoadByName()
        {
            // Loading as Type gives the Type itself. An unknown type gives null, and a type that
            // is not a T throws ObjectLoaderException.
            Assert.Equal(typeof(InitAgent), ObjectLoader<Type>.Load(typeof(InitAgent).AssemblyQualifiedName));
            Assert.Null(ObjectLoader<object>.Load("No.Such.Type, Nowhere"));
            Assert.Throws<ObjectLoaderException>(() => ObjectLoader<IComponentInitializationAgent>.Load(typeof(TestResources).AssemblyQualifiedName));

            int calls = InitAgent.Calls;
            ComponentInitialization.InvokeComponentInitializationAgent(typeof(InitAgent).AssemblyQualifiedName);
            Assert.Equal(calls + 1, InitAgent.Calls);
            Assert.Throws<ComponentInitializationException>(() => ComponentInitialization.InvokeComponentInitializationAgent(typeof(TestResources).AssemblyQualifiedName));

            // The name has the form "Namespace.Class.Property, Assembly", and internal properties
            // are found too. A missing property gives null, and a missing class throws
            // InvalidOperationException.
            Assert.Equal("hello resource", ResourceHelper.GetString("Alvovio.Tests.TestResources.Greeting, Alvovio.Tests"));
            Assert.Equal("internal resource", ResourceHelper.GetString("Alvovio.Tests.TestResources.Hidden, Alvovio.Tests"));
            Assert.Null(ResourceHelper.GetString("Alvovio.Tests.TestResources.Missing, Alvovio.Tests"));
            Assert.Throws<InvalidOperationException>(() => ResourceHelper.GetString("No.Such.Class.Prop, Nowhere"));
        }
    }
}
