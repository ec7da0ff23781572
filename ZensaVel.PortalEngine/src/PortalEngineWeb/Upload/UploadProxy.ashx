<%@ WebHandler Language="C#" Class="ZensaVel.PortalEngine.Handlers.UploadHandler" %>
