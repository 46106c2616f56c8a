/*
 * Checks the path locations store. Adding a path returns its row key, and an equal path returns
 * the existing key. Paths inside the document folder are kept relative. A collection's folder
 * location is looked up by the collection's key.
 */
using System.IO;
using Example;
using GARTARO.C1.Core;
using Xunit;

namespace GARTARO.C1.SQLitePersistence.Tests
{
    public class PathLocationTests : CatalogTestBase
    {
        [Fact]
        public void ANewPathGetsARowAndAKnownPathItsPK_AlsoAfterReopening()
        {
            var store = Layer.GetPathLocationsStore();
            long pk = store.AddNew(new CrossPlatformPath("/photos/2026", false));
            // Backslashes and a trailing separator still match /photos/2026, so only two rows
            // exist. After Reopen, the same path finds the stored row instead of adding one.
            Assert.Equal(pk, store.AddNew(new CrossPlatformPath("\\photos\\2026\\", false)));
            Assert.NotEqual(pk, store.AddNew(new CrossPlatformPath("/photos/2025", false)));
            Assert.Equal(2L, Sql("SELECT COUNT(*) FROM ZPATHLOCATION"));

            Reopen();
            Assert.Equal(pk, Layer.GetPathLocationsStore().AddNew(new CrossPlatformPath("/photos/2026", false)));
            Assert.Equal(2L, Sql("SELECT COUNT(*) FROM ZPATHLOCATION"));
        }

        [Fact]
        public void APathInsideTheDocumentFolderIsStoredRelativeAndComesBackAsTheSamePlace()
        {
            var capture = new CrossPlatformPath(Path.Combine(Folder, "Capture"), false);
            capture.MakeRelativeIfPossible(Folder);
            long pk = Layer.GetPathLocationsStore().AddNew(capture);
            // Inside the folder given to GetPathLocationsStore on open, the path is stored as the
            // relative 'Capture' and resolves back to the absolute path.
            Assert.Equal("1 Capture", Sql($"SELECT ZISRELATIVE || ' ' || ZRELATIVEPATH FROM ZPATHLOCATION WHERE Z_PK = {pk}"));

            Reopen();
            Assert.True(Layer.GetPathLocationsStore().FromID(pk).CrossPlatformPath.ArePathsEqual(new CrossPlatformPath(Path.Combine(Folder, "Capture"), false)));
        }

        [Fact]
        public void FolderLocationOfACollection_OrMinusOne()
        {
            var pictures = Insert(new FolderCollection("Pictures", "/pictures", Session), "FolderCollection");
            var album = Insert(new Collection("Album"), "Album");

            Assert.Equal(Layer.GetPathLocationsStore().AddNew(new CrossPlatformPath("/pictures", false)), Layer.GetFolderLocationFromCollectionPk(pictures.DatabaseID));
            // An album has no folder location and an unknown key finds nothing, and both give -1.
            Assert.Equal(-1L, Layer.GetFolderLocationFromCollectionPk(album.DatabaseID));
            Assert.Equal(-1L, Layer.GetFolderLocationFromCollectionPk(999L));
        }
    }
}
