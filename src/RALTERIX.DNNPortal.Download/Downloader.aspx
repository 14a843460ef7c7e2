<%@ Page Language="C#" Inherits="RALTERIX.DNN.Modules.Download.Downloader" AutoEventWireup="false" %>
