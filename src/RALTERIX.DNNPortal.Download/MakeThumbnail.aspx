<%@ Page Language="C#" Inherits="RALTERIX.DNN.Modules.Download.MakeThumbnail" AutoEventWireup="false" %>
