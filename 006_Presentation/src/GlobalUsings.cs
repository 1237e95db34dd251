// The game's own namespaces, visible to the global-namespace files.
global using LostFaces;
global using LostFaces.Application;
global using LostFaces.Domain;
global using LostFaces.Infrastructure;
global using LostFaces.Presentation;
global using LostFaces.Presentation.Unity;
