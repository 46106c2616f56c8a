/*
 * Drives the persistence layer through one pass in a fixed order. It prints the stored path
 * locations, then writes the document with a root collection, naming counters and recipes. Next it
 * adds four collections of three kinds, then edits one, moves the folder collection's path and
 * deletes one. Finally it reads everything back and prints it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Example;
using GARTARO.C1.Core.ModelEntities.FeatureSpecific;
using GARTARO.C1.SQLitePersistence;

// Plays the calling program: opens (or creates) a catalog in the folder given, then runs every job of the persistence layer once.
string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "catalog");
// Created first, since the database file is placed inside it.
Directory.CreateDirectory(folder);
using var layer = new PersistencyLayerCommands(Path.Combine(folder, "catalog.cocatalogdb"));
var store = layer.GetPathLocationsStore(folder);
// Locations are printed ordered by PK, each with its full path.
Console.WriteLine($"Path locations already stored: {string.Join(", ", store.Locations.OrderBy(l => l.PK).Select(l => $"{l.PK} {l.CrossPlatformPath.FullPath}"))}");

var session = new Session { FolderPath = folder, BarcodeValue = "4711", CaptureNamingName = "Shoot", CaptureNamingTokenBasedFormat = "[Name]_[Counter]", CaptureNamingCounter = 12 };
var root = new Collection("Root");
// Inserted before the session points to it and before the document row is written.
layer.InsertCollection(root, layer.GetEntityID("Album"), session);
session.RootCollection = root;
layer.UpdateDocument(session);
layer.UpdateDocumentNamingAndCounters(session);
session.OutputRecipes.AddRange(new[] { "JPEG large", "TIFF 16 bit" });
// The flag marks the recipe list as changed; the session is passed twice below, as document and as
// content provider.
session.IsOutputRecipesDirty = true;
session.DestinationDocumentManager.SelectedDestination = new DestinationDocument { Name = "JPEG large" };
layer.UpdateDocumentRecipe(session, session);
layer.UpdateBackupInfo(DateTime.Now, Path.Combine(folder, "Backups"), Path.Combine(folder, "Backups", "Catalog"));

var album = new Collection("Favourites");
// Variants 1 and 2 start selected; after the edit further down only 2 is left.
album.Data.SelectedVariantsIds.AddRange(new[] { 1L, 2L });
layer.InsertCollection(album, layer.GetEntityID("Album"), session);
var pictures = new FolderCollection("Pictures", Path.Combine(folder, "Pictures"), session);
layer.InsertCollection(pictures, layer.GetEntityID("FolderCollection"), session);
// The nested initializer sets SmartCriteria on the Data object the collection already owns, since
// Data has no setter.
var smart = new SmartCollection("Five stars") { Data = { SmartCriteria = "Rating = 5" } };
session.RecentCollections.Add(smart);
layer.InsertCollection(smart, layer.GetEntityID("SmartCollection"), session);
var scratch = new Collection("Scratch");
layer.InsertCollection(scratch, layer.GetEntityID("Album"), session);

// Edits go straight into Data, which UpdateCollection then reads; the primary variant is given as
// a Variant with ID 2.
album.Data.CollectionName = "Favourites 2026";
album.Data.SelectedVariantsIds.Remove(1L);
album.PrimaryVariant = new Variant(2L);
layer.UpdateCollection(session, album, null);
// Both location PKs come back through out values; the new path is a sibling of the old one in the
// same folder.
layer.RenameCollectionFolderPath(pictures, pictures.Path, out long? oldLocation, Path.Combine(folder, "Photos"), out long? newLocation);
Console.WriteLine($"Renamed folder collection {pictures.DatabaseID}: location {oldLocation} -> {newLocation}, now {layer.GetFolderLocationFromCollectionPk(pictures.DatabaseID)}");
layer.DeleteCollection(scratch.DatabaseID);
Console.WriteLine($"Deleted collection {scratch.DatabaseID}");

layer.TryGetCollections(session, CancellationToken.None, out var collections);
foreach (var c in collections)
{
    // FolderLocationData and its PathDetails can each be null, hence the null-conditional chain.
    Console.WriteLine($"Collection {c.DatabaseID} {c.EntityName} '{c.CollectionName}' folder: {c.FolderLocationData?.PathDetails?.FullPath} sort: {c.SortOrder} "
        + $"primary variant: {c.PrimaryVariantDatabaseID} selected: [{string.Join(", ", c.SelectedVariantsIds)}] images: {c.ImageCount} variants: {c.VariantCount}");
}
Console.WriteLine($"Recent (cache) collections: {string.Join(", ", layer.GetCacheCollections())}");
Console.WriteLine($"Enabled recipes: {string.Join(", ", layer.GetOutputRecipesCollection())}; selected: {layer.GetSelectedRecipes(root.DatabaseID)}");
