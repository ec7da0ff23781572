<%@ WebHandler Language="C#" Class="ZensaVel.PortalEngine.PortalEngineWeb.tinyproxy" %>
