// The JavaScript functions the back-office pages call through IJSRuntime.

// Starts TinyMCE on every textarea of class mceEditor; resolves once the editors are ready.
window.TinyMceLoader = function () {
    return tinymce.init({ selector: 'textarea.mceEditor', promotion: false, height: 400 });
};

window.TinyMceUnLoad = function () {
    if (window.tinymce) tinymce.remove();
};

window.TinyMceSetContent = function (id, content) {
    var editor = window.tinymce && tinymce.get(id);
    if (editor) editor.setContent(content || '');
    else if (document.getElementById(id)) document.getElementById(id).value = content || '';
};

window.TinyMceGetValue = function (id) {
    var editor = window.tinymce && tinymce.get(id);
    if (editor) return editor.getContent();
    var element = document.getElementById(id);
    return element ? element.value : '';
};

// Downloads data (base64 text or bytes) as a file.
window.saveAsFile = function (filename, data) {
    var bytes = typeof data === 'string' ? Uint8Array.from(atob(data), function (c) { return c.charCodeAt(0); }) : data;
    var link = document.createElement('a');
    link.download = filename;
    link.href = URL.createObjectURL(new Blob([bytes], { type: 'application/octet-stream' }));
    document.body.appendChild(link);
    link.click();
    document.body.removeChild(link);
    URL.revokeObjectURL(link.href);
};

// Opens the file picker of the input with the given id.
window.TriggerClick = function (id) {
    var element = document.getElementById(id);
    if (element) element.click();
};
