/*
 * Checks how the persistency layer writes, rewrites, deletes and loads collections in the catalog
 * file. Each test inserts collections through the base Insert, which asserts success. It then
 * calls the layer again or writes rows directly with Sql. Stored columns are joined into one
 * string and compared with the expected text. The entity name given to Insert sets the row's
 * Z_ENT, and TryGetCollections is checked against image and variant counts worked out for each
 * kind.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Example;
using GARTARO.C1.Core;
using GARTARO.C1.Core.ModelEntities;
using GARTARO.C1.Core.ModelEntities.Files;
using GARTARO.C1.Core.ModelEntities.ModelEntitiesErrors;
using GARTARO.C1.ImageCoreWrapper;
using Xunit;

namespace GARTARO.C1.SQLitePersistence.Tests
{
    public class CollectionTests : CatalogTestBase
    {
        /// <summary>
        /// Implements ICollection without being a Collection, giving InsertCollection something it
        /// rejects with an ArgumentException.
        /// </summary>
        private class NotPersistableCollection : ICollection
        {
            public bool IsDirty { get; set; }
            public IVariant CompareVariant => null;
            public IVariant PrimaryVariant => null;
        }

        /// <summary>
        /// Joins one collection's selected variant ids with commas. group_concat over no rows gives
        /// NULL, which 'as string' turns into null.
        /// </summary>
        private string Selection(long collectionPK) => Sql($"SELECT group_concat(ZSELECTEDVARIANTS) FROM Z_SELECTEDVARIANTS WHERE ZSELECTEDINCOLLECTIONS = {collectionPK}") as string;

        [Fact]
        public void InsertCollectionStoresTheRowAndSelection_AndRefusesACollectionItCannotStore()
        {
            var album = new Collection("Trip") { Data = { Index = 4, Collapsed = true, SortOrder = SortOrder.Rating, SortAscending = false, ParentCollectionPK = 1L, SelectedVariantsIds = { 5L, 6L } } };
            Insert(album, "Album");

            Assert.False(album.IsDirty);
            // Expected 'Trip 4 1 Rating DESC 1 1': index 4, Collapsed as 1, sort field and
            // direction together in ZSORTORDER (SortAscending false gives DESC), parent 1 and
            // document 1.
            Assert.Equal($"{Layer.GetEntityID("Album")} Trip 4 1 Rating DESC 1 1", Sql($"SELECT Z_ENT || ' ' || ZNAME || ' ' || ZCOLLECTIONINDEX || ' ' || ZCOLLAPSED || ' ' || ZSORTORDER || ' ' || ZPARENT || ' ' || ZDOCUMENT FROM ZCOLLECTION WHERE Z_PK = {album.DatabaseID}"));
            Assert.Equal("5,6", Selection(album.DatabaseID));
            Assert.Throws<ArgumentException>(() => Layer.InsertCollection(new NotPersistableCollection(), Layer.GetEntityID("Album"), Session));
        }

        [Fact]
        public void UpdateCollectionRewritesTheRowVariantsSelectionAndFolderLocation()
        {
            var pictures = Insert(new FolderCollection("Pictures", "/photos/a", Session) { Data = { SelectedVariantsIds = { 1L, 2L } } }, "FolderCollection");
            pictures.Data.CollectionName = "Renamed";
            pictures.Data.SelectedVariantsIds.Remove(1L);
            pictures.PrimaryVariant = new Variant(7L);
            pictures.Path = "/photos/b";
            pictures.IsDirty = true;
            Assert.Equal(DbResult.Success, Layer.UpdateCollection(Session, pictures, null));

            // No compare variant was set, so the column stays NULL (printed as 'none'), and the
            // next check expects -1 for it in Data.
            Assert.Equal("Renamed 7 none", Sql($"SELECT ZNAME || ' ' || ZPRIMARYVARIANT || ' ' || IFNULL(ZCOMPAREVARIANT, 'none') FROM ZCOLLECTION WHERE Z_PK = {pictures.DatabaseID}"));
            Assert.Equal((7L, -1L), (pictures.Data.PrimaryVariantDatabaseID, pictures.Data.CompareVariantDatabaseID));
            Assert.Equal("2", Selection(pictures.DatabaseID));
            // The folder's path location now holds the new path, stored as 'photos/b' without its
            // leading separator.
            Assert.Equal("photos/b", Sql($"SELECT ZRELATIVEPATH FROM ZPATHLOCATION WHERE Z_PK = {pictures.Data.FolderLocationData.DatabaseId}"));
            Assert.False(pictures.IsDirty);
        }

        [Fact]
        public void DeleteCollectionRemovesTheRowAndItsVariantAndImageLinks()
        {
            var gone = Insert(new Collection("Gone"), "Album");
            var kept = Insert(new Collection("Kept"), "Album");
            // Both collections get a variant link and an image link to id 1. The check can then
            // tell that only the deleted collection's links go, while each list keeps the other
            // collection's key.
            Sql($"INSERT INTO ZVARIANTINCOLLECTION VALUES ({gone.DatabaseID}, 1), ({kept.DatabaseID}, 1); INSERT INTO ZIMAGEINCOLLECTION VALUES ({gone.DatabaseID}, 1), ({kept.DatabaseID}, 1)");

            Assert.Equal(DbResult.Success, Layer.DeleteCollection(gone.DatabaseID));
            Assert.Equal($"{kept.DatabaseID} {kept.DatabaseID} {kept.DatabaseID}", Sql("SELECT (SELECT group_concat(Z_PK) FROM ZCOLLECTION) || ' ' || "
                + "(SELECT group_concat(ZCOLLECTION) FROM ZVARIANTINCOLLECTION) || ' ' || (SELECT group_concat(ZCOLLECTION) FROM ZIMAGEINCOLLECTION)"));
        }

        [Fact]
        public void RenamingAFolderPointsTheRowAtTheNewLocation_AndLeavesACollectionNotInTheDatabaseAlone()
        {
            var pictures = Insert(new FolderCollection("Pictures", "/photos/old", Session), "FolderCollection");
            // oldPK is the location the collection pointed at before the rename, and newPK is the
            // location of the new path, which the row then points at.
            Layer.RenameCollectionFolderPath(pictures, "/photos/old", out long? oldPK, "/photos/new", out long? newPK);

            Assert.Equal(pictures.Data.FolderLocationData.DatabaseId, oldPK);
            Assert.NotEqual(oldPK, newPK);
            Assert.Equal(newPK, Layer.GetFolderLocationFromCollectionPk(pictures.DatabaseID));

            var notStored = new FolderCollection("Elsewhere", "/photos/elsewhere", Session);
            // A collection that was never inserted still gets newPK back for the same new path, so
            // that location is reused. The query below shows that only the stored collection
            // points at it.
            Layer.RenameCollectionFolderPath(notStored, "/photos/elsewhere", out long? elsewherePK, "/photos/new", out long? samePK);
            Assert.Equal(newPK, samePK);
            Assert.Equal($"{pictures.DatabaseID}", Sql($"SELECT group_concat(Z_PK) FROM ZCOLLECTION WHERE ZFOLDERLOCATION = {newPK}"));
        }

        [Fact]
        public void TryGetCollectionsLoadsEveryCollectionWithItsValuesLinksAndCountsByKind()
        {
            var photos = Insert(new FolderCollection("Photos", "/photos", Session), "FolderCollection");
            var capture = new CrossPlatformPath(Path.Combine(Folder, "Capture"), false);
            // Image 4 is placed in this folder inside the catalog folder, and it is the image
            // expected in the internals collection.
            capture.MakeRelativeIfPossible(Folder);
            long captureLocation = Layer.GetPathLocationsStore().AddNew(capture);
            long photosLocation = photos.Data.FolderLocationData.DatabaseId;
            var album = Insert(new Collection("Album") { Data = { ProjectPK = 5L, SortOrder = SortOrder.CaptureDate, SortAscending = true, SelectedVariantsIds = { 2L } } }, "Album");
            Insert(new SmartCollection("Smart") { Data = { ProjectPK = 5L } }, "SmartCollection");
            Insert(new Collection("All"), "CatalogAllImagesCollection");
            Insert(new Collection("Internals"), "CatalogInternalsFolderCollection");
            Insert(new Collection("Trash"), "TrashCollection");
            // the program's images: 1 to 3 in /photos (2 with two variants, 3 trashed), 4 in the catalog folder; the album links image 2
            Sql($"INSERT INTO ZIMAGE (Z_PK, ZIMAGELOCATION, ZISTRASHED) VALUES (1, {photosLocation}, 0), (2, {photosLocation}, 0), (3, {photosLocation}, 1), (4, {captureLocation}, 0);"
                + "INSERT INTO ZVARIANT (Z_PK, ZIMAGE) VALUES (1, 1), (2, 2), (3, 2), (4, 3), (5, 4);"
                + $"INSERT INTO ZIMAGEINCOLLECTION VALUES ({album.DatabaseID}, 2); INSERT INTO ZVARIANTINCOLLECTION VALUES ({album.DatabaseID}, 2), ({album.DatabaseID}, 3)");

            Assert.Equal(DbResult.Success, Layer.TryGetCollections(Session, CancellationToken.None, out var loaded));

            // Worked counts, as images/variants. Photos counts images 1 to 3, trashed 3 included,
            // and variants 1 to 4. All leaves out trashed image 3 and its variant 4, giving images
            // 1, 2, 4 and variants 1, 2, 3, 5. Internals has image 4 with variant 5, and Trash has
            // image 3 with variant 4. Album counts its links: image 2 and variants 2 and 3. Smart
            // shares ProjectPK 5 with it and is expected at the same 1/2. The list is expected in
            // insertion order.
            Assert.Equal(new[] { "Photos FolderCollection 3/4", "Album Album 1/2", "Smart SmartCollection 1/2", "All CatalogAllImagesCollection 3/4",
                    "Internals CatalogInternalsFolderCollection 1/1", "Trash TrashCollection 1/1" },
                loaded.Select(c => $"{c.CollectionName} {c.EntityName} {c.ImageCount}/{c.VariantCount}"));
            // The folder collection's image ids are those of images located in its folder, here
            // including trashed image 3.
            Assert.Equal(new[] { 1L, 2L, 3L }, loaded[0].ImageIds);
            Assert.Equal("/photos", loaded[0].FolderLocationData.PathDetails.FullPath);
            Assert.Equal(new[] { 2L }, loaded[1].SelectedVariantsIds);
            Assert.Equal(new[] { 2L, 3L }, loaded[1].VariantLinks.Select(link => link.VariantId));
            Assert.Equal((album.Data.UUID, SortOrder.CaptureDate, true, 5L), (loaded[1].UUID, loaded[1].SortOrder, loaded[1].SortAscending, loaded[1].ProjectPK));
        }

        [Fact]
        public void LoadingCollectionsStopsWhenCancelled()
        {
            Insert(new Collection("Album"), "Album");
            using var cancellation = new CancellationTokenSource();
            // The token is cancelled before TryGetCollections starts, and the result must be
            // Cancelled even though there is a collection to load.
            cancellation.Cancel();

            Assert.Equal(DbResult.Cancelled, Layer.TryGetCollections(Session, cancellation.Token, out _));
        }

        [Fact]
        public void ASessionsRecentCollectionsAreCacheCollections_AndItsFolderCollectionsBelongToNoDocument()
        {
            var recent = new Collection("Recent");
            // This collection is registered on the session before Insert, which receives the
            // session. GetCacheCollections then returns only this collection's key, not the other
            // two.
            Session.RecentCollections.Add(recent);
            Insert(recent, "Album");
            var selects = new FolderCollection("Selects", "/selects", Session);
            Session.SelectsFolderCollection = selects;
            Insert(selects, "FolderCollection");
            var album = Insert(new Collection("Album"), "Album");

            Assert.Equal(new[] { recent.DatabaseID }, Layer.GetCacheCollections());
            // The selects folder collection has a NULL document, read as DBNull.Value, while the
            // plain album is tied to document 1.
            Assert.Equal(DBNull.Value, Sql($"SELECT ZDOCUMENT FROM ZCOLLECTION WHERE Z_PK = {selects.DatabaseID}"));
            Assert.Equal(1L, Sql($"SELECT ZDOCUMENT FROM ZCOLLECTION WHERE Z_PK = {album.DatabaseID}"));
        }
    }
}
