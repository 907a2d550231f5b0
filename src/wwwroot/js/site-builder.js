// Site builder canvas script: keyboard shortcuts, the preview iframe and its messages.
// Every export is a call the canvas page (SiteBuilderCanvas) makes.

const INVOKABLE = new Set([
    'OnIframeReady', 'OnIframeSelect', 'OnIframeClearSelect', 'OnIframeDrop', 'OnIframeEdit',
    'OnWidgetMoved', 'OnRegionReordered',
    'UndoAsync', 'RedoAsync', 'CopySelectedWidget', 'PasteWidgetAsync', 'DeleteSelectedWidget',
]);

let keyHandler = null;
let messageHandler = null;
let frame = null;

/** The canvas method a key press stands for, or null; none while typing in a field. */
function shortcutFor(e) {
    const t = e.target;
    if (t && (t.isContentEditable || /^(INPUT|TEXTAREA|SELECT)$/.test(t.tagName))) return null;
    const mod = e.ctrlKey || e.metaKey;
    const key = (e.key || '').toLowerCase();
    if (mod && key === 'z') return e.shiftKey ? 'RedoAsync' : 'UndoAsync';
    if (mod && key === 'c') return 'CopySelectedWidget';
    if (mod && key === 'v') return 'PasteWidgetAsync';
    if (!mod && e.key === 'Delete') return 'DeleteSelectedWidget';
    return null;
}

/** Runs inside the preview frame; talks to the canvas only through postMessage. */
function frameMain(shortcutFor) {
    const send = (method, ...args) => parent.postMessage({ sb: true, method, args }, '*');
    const widgetOf = el => el && el.closest ? el.closest('[data-sb-instance]') : null;
    const regionOf = el => el && el.closest ? el.closest('[data-sb-region]') : null;
    let dragging = null;

    const style = document.createElement('style');
    style.textContent = '[data-sb-instance]{cursor:pointer}[data-sb-instance]:hover{outline:1px dashed #00bbff;outline-offset:-1px}'
        + '[data-sb-instance].sb-selected{outline:2px solid #00bbff;outline-offset:-2px}'
        + '[data-sb-region].sb-drop-target{box-shadow:inset 0 0 0 2px #00bbff}[data-sb-field]:focus{outline:1px solid #fbbf24}';
    document.head.appendChild(style);

    const select = id => document.querySelectorAll('[data-sb-instance]').forEach(w =>
        w.classList.toggle('sb-selected', w.getAttribute('data-sb-instance') === id));

    document.querySelectorAll('[data-sb-instance]').forEach(w => { w.draggable = true; });
    document.querySelectorAll('[data-sb-field]').forEach(f => {
        f.contentEditable = 'true';
        f.addEventListener('focus', () => { f.dataset.sbOriginal = f.textContent; widgetOf(f).draggable = false; });
        f.addEventListener('blur', () => {
            widgetOf(f).draggable = true;
            if (f.textContent !== f.dataset.sbOriginal)
                send('OnIframeEdit', widgetOf(f).getAttribute('data-sb-instance'), f.getAttribute('data-sb-field'), f.textContent);
        });
    });

    document.addEventListener('click', e => {
        const w = widgetOf(e.target);
        if (w) { select(w.getAttribute('data-sb-instance')); send('OnIframeSelect', w.getAttribute('data-sb-instance')); }
        else { select(null); send('OnIframeClearSelect'); }
    });
    document.addEventListener('keydown', e => {
        const method = shortcutFor(e);
        if (method) { e.preventDefault(); send(method); }
    });
    window.addEventListener('message', e => {
        if (e.source === parent && e.data && e.data.sbSelected !== undefined) select(e.data.sbSelected);
    });

    const clearTargets = () => document.querySelectorAll('.sb-drop-target').forEach(r => r.classList.remove('sb-drop-target'));
    document.addEventListener('dragstart', e => {
        const w = widgetOf(e.target);
        dragging = w ? w.getAttribute('data-sb-instance') : null;
        if (w) e.dataTransfer.setData('text/plain', dragging);
    });
    document.addEventListener('dragend', () => { dragging = null; clearTargets(); });
    document.addEventListener('dragover', e => {
        const region = regionOf(e.target);
        if (!region) return;
        e.preventDefault();
        clearTargets();
        region.classList.add('sb-drop-target');
    });
    document.addEventListener('drop', e => {
        const region = regionOf(e.target);
        clearTargets();
        if (!region) return;
        e.preventDefault();
        const regionId = region.getAttribute('data-sb-region');
        if (!dragging) { send('OnIframeDrop', regionId); return; }
        const moving = document.querySelector(`[data-sb-instance="${dragging}"]`);
        const target = widgetOf(e.target);
        dragging = null;
        if (target && target !== moving) {
            // The target's right half puts the widget beside it, as a column; the left half before it.
            const rect = target.getBoundingClientRect();
            const asColumn = e.clientX > rect.left + rect.width / 2;
            const next = asColumn ? target.nextElementSibling : target;
            const beforeId = next && next.hasAttribute('data-sb-instance') ? next.getAttribute('data-sb-instance') : null;
            send('OnWidgetMoved', moving.getAttribute('data-sb-instance'), regionId, beforeId, asColumn, target.getAttribute('data-sb-instance'));
        } else if (!target && regionOf(moving) === region) {
            // Dropped on empty space of its own region: it goes before the first widget below or right of the drop.
            const others = [...region.querySelectorAll(':scope > [data-sb-instance]')].filter(w => w !== moving);
            const before = others.find(w => {
                const r = w.getBoundingClientRect();
                return e.clientY < r.top || (e.clientY <= r.bottom && e.clientX < r.left + r.width / 2);
            });
            region.insertBefore(moving, before || null);
            const layout = [...region.querySelectorAll(':scope > [data-sb-instance]')]
                .map((w, i) => ({ instanceId: w.getAttribute('data-sb-instance'), tabIndex: i }));
            send('OnRegionReordered', regionId, layout);
        }
    });

    send('OnIframeReady');
}

const FRAME_SCRIPT = `<script>(${frameMain})(${shortcutFor});<\/script>`;

export function init(dotNetRef) {
    document.removeEventListener('keydown', keyHandler);
    keyHandler = e => {
        const method = shortcutFor(e);
        if (!method) return;
        e.preventDefault();
        dotNetRef.invokeMethodAsync(method);
    };
    document.addEventListener('keydown', keyHandler);
}

export function initIframeBridge(dotNetRef, iframe) {
    window.removeEventListener('message', messageHandler);
    frame = iframe;
    messageHandler = e => {
        const m = e.data;
        if (!frame || e.source !== frame.contentWindow || !m || !m.sb || !INVOKABLE.has(m.method)) return;
        dotNetRef.invokeMethodAsync(m.method, ...(m.args || []));
    };
    window.addEventListener('message', messageHandler);
}

export function setSrcdoc(html) {
    if (!frame) return;
    const at = html.lastIndexOf('</body>');
    frame.srcdoc = at < 0 ? html + FRAME_SCRIPT : html.slice(0, at) + FRAME_SCRIPT + html.slice(at);
}

export function postSelected(id) {
    if (frame && frame.contentWindow) frame.contentWindow.postMessage({ sbSelected: id ?? null }, '*');
}

export function destroyAll() {
    document.removeEventListener('keydown', keyHandler);
    window.removeEventListener('message', messageHandler);
    keyHandler = messageHandler = frame = null;
}
