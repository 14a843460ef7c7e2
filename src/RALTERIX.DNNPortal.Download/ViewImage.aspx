<%@ Page Language="C#" Inherits="RALTERIX.DNN.Modules.Download.ViewImage" AutoEventWireup="false" %>
