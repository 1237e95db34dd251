global using LostFaces;
global using LostFaces.Domain;
global using LostFaces.Utilities;
