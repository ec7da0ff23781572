// Client side of the Portal Remote Control: opening, closing and dragging its panel. The panel
// stays open or closed across page loads (sessionStorage).
var PortalRemoteControl = {
    PRCInitialize: function (id, headerClass) {
        this.panelId = id;
        this.show(sessionStorage.getItem('PRCOpen') !== 'false');
        this.PRCMakeDraggable(id, headerClass);
    },

    PRCOpen: function () {
        sessionStorage.setItem('PRCOpen', 'true');
        this.show(true);
    },

    PRCClose: function () {
        sessionStorage.setItem('PRCOpen', 'false');
        this.show(false);
    },

    show: function (open) {
        var panel = document.getElementById(this.panelId || 'PortalRemoteControl'), icon = document.getElementById('PRC-Icon');
        if (panel) panel.style.display = open ? 'block' : 'none';
        if (icon) icon.style.display = open ? 'none' : 'inline';
    },

    // The header (found by its class inside the panel) moves the panel.
    PRCMakeDraggable: function (id, headerClass) {
        var panel = document.getElementById(id), header = panel && panel.querySelector('.' + headerClass);
        if (!header || header.prcDraggable) return;
        header.prcDraggable = true;
        header.onmousedown = function (e) {
            var dx = e.clientX - panel.offsetLeft, dy = e.clientY - panel.offsetTop;
            document.onmousemove = function (m) {
                panel.style.left = (m.clientX - dx) + 'px';
                panel.style.top = (m.clientY - dy) + 'px';
            };
            document.onmouseup = function () { document.onmousemove = document.onmouseup = null; };
            return false;
        };
    }
};
