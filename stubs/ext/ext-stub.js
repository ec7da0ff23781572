// Stand-in for the few Ext JS 1.1 calls the code makes; Ext JS 1.1 is served by no registry.
// Ext.onReady, Ext.Msg.alert, Ext.Toolbar.Separator (read by sn.js's toolbar) and a minimal
// Ext.BasicDialog(el, config) with show() and hide().
var Ext = Ext || {};

(function () {
    var BOX = 'position:absolute;z-index:1001;background:#fff;border:1px solid #7a8fa8;box-shadow:0 4px 16px rgba(0,0,0,.3);font:12px Arial,sans-serif;';
    var MASK = 'position:fixed;left:0;top:0;right:0;bottom:0;z-index:1000;background:rgba(0,0,0,.3);';

    function add(tag, style, parent) {
        var el = document.createElement(tag);
        el.style.cssText = style;
        (parent || document.body).appendChild(el);
        return el;
    }

    function center(el) {
        el.style.left = Math.max(0, (window.innerWidth - el.offsetWidth) / 2 + window.pageXOffset) + 'px';
        el.style.top = Math.max(0, (window.innerHeight - el.offsetHeight) / 2 + window.pageYOffset) + 'px';
    }

    Ext.onReady = function (fn) {
        if (document.readyState === 'loading') document.addEventListener('DOMContentLoaded', fn);
        else fn();
    };

    Ext.Msg = {
        alert: function (title, msg) {
            var mask = add('div', MASK), box = add('div', BOX + 'min-width:260px;max-width:500px;');
            add('div', 'padding:5px 8px;background:#dfe8f6;font-weight:bold;', box).textContent = title;
            add('div', 'padding:10px;white-space:pre-wrap;', box).textContent = msg;
            var ok = add('button', 'margin:0 10px 10px;', box);
            ok.type = 'button';
            ok.textContent = 'OK';
            ok.onclick = function () {
                document.body.removeChild(box);
                document.body.removeChild(mask);
            };
            center(box);
            ok.focus();
        }
    };

    Ext.Toolbar = {
        Separator: function () { this.isSeparator = true; }
    };

    // config: {title, width, height, modal}; the other Ext options are ignored.
    Ext.BasicDialog = function (el, config) {
        this.el = typeof el === 'string' ? document.getElementById(el) : el;
        this.config = config || {};
    };

    Ext.BasicDialog.prototype.show = function () {
        var el = this.el, c = this.config;
        el.style.cssText += ';' + BOX + 'overflow:auto;display:block;' + (c.width ? 'width:' + c.width + 'px;' : '') + (c.height ? 'height:' + c.height + 'px;' : '');
        if (c.title && !el.getAttribute('data-title')) {
            el.setAttribute('data-title', c.title);
            el.insertBefore(add('div', 'padding:5px 8px;background:#dfe8f6;font-weight:bold;', el), el.firstChild).textContent = c.title;
        }
        if (c.modal && !this.mask) this.mask = add('div', MASK);
        center(el);
    };

    Ext.BasicDialog.prototype.hide = function () {
        this.el.style.display = 'none';
        if (this.mask) document.body.removeChild(this.mask);
        this.mask = null;
    };
})();
