<%@ WebHandler Language="C#" CodeBehind="MenuFavorites.ashx.cs" Class="ElreDor.Handler.MenuFavorites" %>
